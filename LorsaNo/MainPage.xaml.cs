/*
 * Home page whose buttons each push a new page onto the navigation stack; only the sync button
 * chooses its target, based on the stored App.Token.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace LorsaNo
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        public async void EnterScores_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new TargetPage());
        }

        async void Sync_Clicked(object sender, System.EventArgs e)
        {
            // An empty token or the string "0" sends the user to TokenPage; any other value goes
            // straight to SyncingPage.
            if (App.Token != string.Empty && App.Token != "0")
            {
                await Navigation.PushAsync(new SyncingPage());
            }
            else
            {
                await Navigation.PushAsync(new TokenPage());
            }
        }

        async void Settings_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage());
        }
    }
}
