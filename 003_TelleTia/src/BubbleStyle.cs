/*
 * Selects whether plan tiles show a bouncing or a fixed round bubble.
 */
namespace TelleTia
{
    public enum BubbleStyle
    {
        BouncingBubble,
        FixedRoundBubble
    }
}
