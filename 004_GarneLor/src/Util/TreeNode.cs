namespace GarneLor.Util
{
    public class TreeNode<T>
    {
    }
}
