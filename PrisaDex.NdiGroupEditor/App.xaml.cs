using Framework.UI.Localization;

using System;
using System.Linq;
using System.Windows;

namespace PrisaDex.NdiGroupEditor
{

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// To be reworked, used to determine which frontend config to use.
        /// </summary>
        private static string m_ProductName = "";

        /// <summary>
        /// Initial start up function. Used for configurations where inconsistiecies arise
        /// between product's (such as Topaz vs Onyx).
        /// </summary>
        /// <param name="args">Startup arguments; "-product" names the product.</param>
        protected override void OnStartup(StartupEventArgs args)
        {
            base.OnStartup(args);
            // Set here, before any window exists; the StartupUri window is created only after
            // OnStartup returns.
            Framework.UI.UnifiedDisplayManager.LaunchConfig.DisableUdm = true;

            string product = "unknown";
            int productIndex = -1;

            // If "-product" appears more than once, the last one wins; productIndex stays -1
            // when it is absent. Example: args ["-product", "Verdi"] give productIndex = 1 and
            // product "Verdi".
            for (int i = 0; i < args.Args.Count(); i++)
            {
                if (string.Equals(args.Args[i], "-product", StringComparison.OrdinalIgnoreCase))
                {
                    productIndex = i + 1;
                }
            }
            // When "-product" is the last argument, productIndex equals the count and the
            // product stays "unknown".
            if (productIndex > 0 && productIndex < args.Args.Count())
            {
                product = args.Args[productIndex];
            }
            // Names are compared ignoring case; any other name, including "unknown", gets the Onyx
            // brushes.
            if (string.Equals(product, "Vectar", StringComparison.OrdinalIgnoreCase)
                || string.Equals(product, "Verdi", StringComparison.OrdinalIgnoreCase)
                || string.Equals(product, "vPCR_SW", StringComparison.OrdinalIgnoreCase)
                || string.Equals(product, "SELROTO_SDI_IO", StringComparison.OrdinalIgnoreCase)
                || string.Equals(product, "SELROTO_2110_IO", StringComparison.OrdinalIgnoreCase))
            {
                Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri("/Components.UI.Styles;Component/Topaz/Brushes-Shared.xaml", UriKind.Relative)) as ResourceDictionary);
            }
            else
            {
                Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri("/Components.UI.Styles;Component/Onyx/Brushes-Shared.xaml", UriKind.Relative)) as ResourceDictionary);
            }
            // ProductName reads this static field, so it is empty until OnStartup has run.
            m_ProductName = product;
        }

        /// <summary>
        /// Mostly just for testing, will catch exceptions otherwise invisible to the user.
        /// </summary>
        public App()
        {
            // Attached in the constructor, before OnStartup, so failures during start-up are
            // reported too. The handler only shows the error; it does not keep the process from
            // ending.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        public string ProductName { get { return m_ProductName; } }

        /// <summary>
        /// Listener for UnhandledExceptions. Used for developer debugging,
        /// tells the user there was an exception.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed object; its ToString shows type, message and stack trace
            // when it is an Exception.
            System.Windows.MessageBox.Show(e.ExceptionObject.ToString(), "Fatal Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
        }


    }
}
