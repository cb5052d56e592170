using System.Windows;

namespace NDI_Test_Pattern_Generator;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{


}
