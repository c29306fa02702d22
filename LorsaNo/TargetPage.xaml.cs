/*
 * Builds one button for each target in the stored competition.xml. Each button keeps its target
 * id, and clicking it opens ScoringPage for that target. If the file is empty, a message is shown
 * instead.
 */
namespace LorsaNo {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TargetPage : ContentPage {
        
        public TargetPage() {
            this.InitializeComponent();
            LoadTargets();
        }
        private void LoadTargets()
        {
            string xmlString = GetResourceTextFile("competition.xml");
            // An empty string from GetResourceTextFile means no competition has been retrieved
            // yet.
            if (xmlString == string.Empty)
            {
                lblInfo.Text = "No Competition loaded onto device!";
                return;
            }
            else
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml(xmlString);
                var targetList = xmlDoc.GetElementsByTagName("target");
                foreach (System.Xml.XmlNode target in targetList)
                {
                    // A missing attribute gives null, which leaves the button without text or
                    // without an id.
                    string sTargetName = target.Attributes["name"]?.Value;
                    string sTargetId = target.Attributes["targetid"]?.Value;

                    Button btnNew = new Button();
                    btnNew.Text = sTargetName;
                    // The target id travels with the button, so one click handler serves every
                    // target.
                    btnNew.CommandParameter = sTargetId;
                    btnNew.Clicked += TargetButton_Click;
                    this.buttonHolder.Children.Add(btnNew);
                }
            }

        }

        public string GetResourceTextFile(string filename)
        {
            Classes.Adhoc adhoc = new Classes.Adhoc();
            return adhoc.GetResourceTextFile(filename);
        }

        private async void TargetButton_Click(object sender, EventArgs e)
        {
            string sText = ((Button)sender).CommandParameter.ToString();
            int iTarget = 0;
            // A non-numeric id leaves iTarget at 0. Because of the check below, such a button does
            // nothing, and only positive ids open ScoringPage.
            Int32.TryParse(sText, out iTarget);
            if (iTarget > 0)
            {
                ScoringPage newPage = new ScoringPage();
                newPage.TargetId = iTarget;
                await Navigation.PushAsync(newPage);
            }
        }
    }
}
