namespace MultiWoWLauncher {
    public partial class App : System.Windows.Application {
    }
}
