namespace HashCalculator {
    public partial class App : System.Windows.Application {
    }
}
