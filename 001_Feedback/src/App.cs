namespace Feedback;
using System.Windows;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    #region Constructor

    /// <summary>
    /// Main constructor
    /// </summary>
    public App() { }
    #endregion
}
