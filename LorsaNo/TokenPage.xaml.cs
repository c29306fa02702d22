/*
 * Requests a token from the configured server by sending the device name over UDP to port 8080 and
 * waiting up to five seconds for one reply. A token is stored in App.Token and the page is
 * replaced by SyncingPage; a timeout, the reply "0" or any exception is reported on this page
 * instead.
 */
namespace LorsaNo {
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TokenPage : ContentPage {
        
        public TokenPage()
        {
            this.InitializeComponent();
        }

        private async void RequestPermission_Click(object sender, EventArgs e)
        {
            try
            {
                var settings = App.Database.GetMainData();
                // The reply arrives through an event, so it is turned into a task that can be
                // raced against a timeout; TrySetResult lets a second reply pass without throwing.
                var answer = new TaskCompletionSource<string>();
                Classes.UDPSocket udp = new Classes.UDPSocket();
                udp.MessageReceived += (s, args) => answer.TrySetResult(udp.Message.Message);
                //JalvaRia answers the device name with a token, or "0" when it refuses the device
                udp.Client(settings.ServerName, 8080);
                udp.Send(settings.DeviceName);

                // Task.WhenAny returns whichever task finishes first, so getting the delay back
                // means no reply came within 5000 ms.
                if (await Task.WhenAny(answer.Task, Task.Delay(5000)) != answer.Task)
                {
                    await DisplayAlert("Connection Timeout", "Failed to connect with JalvaRia.", "OK");
                    return;
                }
                // answer.Task has completed by this point, so Result returns at once.
                if (answer.Task.Result == "0")
                {
                    lblInfo.Text = "JalvaRia refused permission for this device";
                    return;
                }

                App.Token = answer.Task.Result;
                // This page is popped before SyncingPage is pushed, so going back from SyncingPage
                // skips the token page.
                await Navigation.PopAsync();
                await Application.Current.MainPage.Navigation.PushAsync(new SyncingPage());
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
    }
}
