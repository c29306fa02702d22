/*
 * Loads the single settings record from the app database, or a new empty one when none is stored,
 * and binds the device-name and host-name entries to it so edits change that object; the Save
 * button writes the object back.
 */
namespace LorsaNo {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage {
        
        private Models.MainData data;
        
        public SettingsPage() {
            this.InitializeComponent();
            data = App.Database.GetMainData();
            if (data == null)
            {
                data = new Models.MainData();
            }
            // Each entry binds to the same data object, so Save_Clicked only needs to persist that
            // object.
            txtDevice.BindingContext = data;
            txtDevice.SetBinding(Entry.TextProperty, "DeviceName");
            txtHostname.BindingContext = data;
            txtHostname.SetBinding(Entry.TextProperty, "ServerName");
        }
        
        private async void Save_Clicked(object sender, EventArgs e)
        {
            await App.Database.SaveMainDataAsync(data);
            DisplayAlert("Saved", "Settings saved successfully", "OK");
        }
    }
}
