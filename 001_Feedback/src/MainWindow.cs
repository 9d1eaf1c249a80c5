namespace Feedback;
using System.IO;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : System.Windows.Window
{
    #region Constructor

    /// <summary>
    /// Main constructor
    /// </summary>
    public MainWindow()
    {
        this.InitializeComponent();
        this.windowsVer = System.Environment.OSVersion.Version.ToString();
    }
    #endregion

    #region Methods

    #region Events

    /// <summary>
    /// Event raise to Cancel_Click
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event data.</param>
    private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// Event raise to Accept_Click
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event data.</param>
    private void Accept_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        this.textBoxContent = this.FeedbackText.Text;
        // Without an existing log, nothing is written or sent.
        this.sendData();
        this.Close();
    }
    #endregion

    /// <summary>
    /// Function to sendData
    /// </summary>
    private void sendData()
    {
        //archivo
        string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\Alrenia\";
        string fileName = "error.txt";
        string filePath = path + fileName;

        //comprobamos si existe el fichero
        if ( System.IO.File.Exists(filePath) == true )
        {
            //y lo escribimos
            using (StreamWriter sw = File.AppendText(filePath))
            {
                // The leading NewLine starts the entry on its own line even when the log lacks a
                // final line break.
                sw.WriteLine(sw.NewLine + textBoxContent);
                sw.WriteLine("Windows Version :" + windowsVer);
                // Write leaves no trailing line break; the leading NewLine above handles the next
                // append.
                sw.Write("Email : " + email.Text);
                sw.Close();
            }

            //lo subirímos
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                // The writer is already disposed here, so the appended text is flushed. If the
                // upload fails, Delete is skipped and the log stays for a later send.
                try
                {
                    client.UploadFile("http://api.crashreports.example/api.showcases/crashwindows/","POST",filePath);
                }
                catch (System.Net.WebException)
                {
                    return;
                }
            }

            //y los borramos
            System.IO.File.Delete(filePath);
        }
    }
    #endregion

    #region Fields

    private string textBoxContent;

    private string windowsVer;
    #endregion
}
