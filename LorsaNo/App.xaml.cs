/*
 * Holds app-wide static state: a token, a current competition name, and an AssistDatabase created
 * on first access at Assist.db3 in the local application data folder. That folder path is looked
 * up once and cached. At startup the app shows MainPage inside a NavigationPage.
 */
using System;
using System.IO;
using LorsaNo.Data;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorsaNo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static string Token { get; set; } = string.Empty;
        public static string CurrentCompetition { get; set; } = string.Empty;
        static AssistDatabase database;
        public static AssistDatabase Database
        {
            get
            {
                if (database == null)
                {
                    // Built on the first read, which also resolves AppPath.
                    database = new AssistDatabase(Path.Combine(AppPath, "Assist.db3"));
                }
                return database;
            }
        }
        static string apppath = "";
        public static string AppPath
        {
            get
            {
                // An empty string marks the path as not yet looked up, so the lookup repeats if it
                // returns empty.
                if (apppath == "")
                {
                    apppath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                }
                return apppath;
            }
        }
        public App()
        {
            InitializeComponent();

            // The NavigationPage gives later pages a stack to push onto and pop from.
            MainPage = new NavigationPage(new MainPage());
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
