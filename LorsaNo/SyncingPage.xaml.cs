/*
 * Moves competition data between the device and a server on port 8080. Each request carries the
 * shared App.Token in the query string. Sending posts every locally stored score one at a time and
 * stops at the first rejected one. Retrieving downloads the competition XML, clears the stored
 * scores and saves the XML as competition.xml, which TargetPage reads to build its target buttons.
 * A 403 response, or any failure while retrieving, clears the token and replaces this page with
 * TokenPage.
 */
namespace LorsaNo {
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncingPage : ContentPage {
        
        System.Timers.Timer timer = new System.Timers.Timer();

        public SyncingPage()
        {
            this.InitializeComponent();
        }



        /// <summary>
        /// Writes the XML under the fixed name competition.xml. TargetPage.GetResourceTextFile
        /// reads that same name back, so the two names must stay in step.
        /// </summary>
        private void SaveXML(string xml)
        {
            Classes.Adhoc adhoc = new Classes.Adhoc();
            adhoc.SaveResourceTextFile("competition.xml", xml);
        }

        /// <summary>
        /// Posts each score in the order GetScores returns them, one request per score. The loop
        /// ends at the first response that is not 200 OK, so scores after a rejected one are not
        /// sent in this run.
        /// </summary>
        private async void SendCompetition_Click(object sender, EventArgs e)
        {
            var data = App.Database.GetMainData();
            List<Models.EnteredScore> dbScores = App.Database.GetScores();

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // The five-second limit applies to each request. A timeout throws and is
                    // handled by the catch below.
                    client.Timeout = new TimeSpan(0, 0, 5);
                    int icounter = 0;
                    foreach (var results in dbScores)
                    {
                        string body = string.Empty;
                        // The JSON body is built by hand. Every field, numbers included, is sent
                        // as a quoted string.
                        body = body + "{\"TargetID\" : \"" + results.TargetId.ToString() + "\"";
                        body = body + ", \"Shots\" : \"" + results.Shots + "\"";
                        body = body + ", \"DayNumber\" : \"" + results.DayNumber + "\"";
                        body = body + ", \"ScoringArea\" : \"" + results.ScoringArea + "\"";
                        body = body + ", \"Score\" : \"" + results.Score.ToString() + "\"}";

                        StringContent content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
                        var responses = await client.PostAsync("http://" + data.ServerName + ":8080/api/values/PostProducts?token=" + App.Token, content);
                        string answer = await responses.Content.ReadAsStringAsync();
                        // For 404 the start of the response body, compared in upper case, picks
                        // the message. Every 404 ends the loop, including an unrecognised body,
                        // which is shown as it is.
                        if (responses.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            if (answer.ToUpper().StartsWith("TARGET"))
                            {
                                await DisplayAlert("Target Not Found", "Target not on JalvaRia for selected competition.  Make sure JalvaRia is on correct competition", "OK");
                                break;
                            }
                            else if (answer.ToUpper().StartsWith("COMPETITOR"))
                            {
                                await DisplayAlert("Competitor Not Found", "Competitor (" + results.DayNumber + ") not on JalvaRia for selected competition.  Register Competitor and try again.", "OK");
                                break;
                            }
                            else if (answer.ToUpper().StartsWith("SCORING"))
                            {
                                await DisplayAlert("Target Layout", "The following scoring are not on JalvaRia " + results.ScoringArea, "OK");
                                break;
                            }
                            else
                            {
                                await DisplayAlert("NOT FOUND", answer, "OK");
                            }
                            break;
                        }
                        else if (responses.StatusCode == System.Net.HttpStatusCode.NotAcceptable)
                        {
                            await DisplayAlert("Different Event", "Active Competition on JalvaRia is different from the one on this device.", "OK");
                            break;
                        }
                        else if (responses.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        {
                            await DisplayAlert("Forbidden", "Connection not allowed.  Please request permission and try again", "OK");
                            App.Token = "";
                            await Navigation.PopAsync();
                            await Application.Current.MainPage.Navigation.PushAsync(new TokenPage());
                            return;
                        }
                        else if (responses.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            await DisplayAlert("Failed", answer, "OK");
                            break;
                        }
                        else
                        {
                            // Only successful posts are counted, and the label below is reached
                            // only after a success. After 3 of 10 scores it reads "Send 3 of 10".
                            icounter++;
                        }

                        lblInfo.Text = string.Format("Send {0} of {1}", icounter, dbScores.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                // The inner exception is shown when there is one, otherwise the exception itself.
                await DisplayAlert("ERROR", (ex.InnerException ?? ex).ToString(), "OK");
            }
        }

        /// <summary>
        /// Fetches the active competition as XML. The local scores are replaced only when the body
        /// looks like a competition document.
        /// </summary>
        private async void RetrieveCompetition_Click(object sender, EventArgs e)
        {
            var settings = App.Database.GetMainData();

            using (var client = new HttpClient())
            {
                try
                {
                    client.Timeout = new TimeSpan(0, 0, 5);
                    var response = await client.GetAsync("http://" + settings.ServerName + ":8080/api/values/GetCompetition?token=" + App.Token);
                    // 501 is the server's reply when no competition is active.
                    if (response.StatusCode == System.Net.HttpStatusCode.NotImplemented)
                    {
                        //no active competition
                        DisplayAlert("No Active Competition", "Active competition not yet set on JalvaRia server", "OK");
                        return;
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        //access denied
                        DisplayAlert("Forbidden", "You don't have permission to communicate with JalvaRia", "OK");
                        App.Token = "";
                        Navigation.PopAsync();
                        Application.Current.MainPage.Navigation.PushAsync(new TokenPage());
                        return;
                    }

                    string xmlString = await response.Content.ReadAsStringAsync();
                    // A body that does not start with "<competition" (compared in upper case) is
                    // ignored, and nothing is cleared or saved.
                    if (xmlString.ToUpper().StartsWith("<COMPETITION"))
                    {
                        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                        xmlDoc.LoadXml(xmlString);
                        // Tag lookup is case-sensitive, and the name comes from the first matching
                        // element.
                        var compList = xmlDoc.GetElementsByTagName("competition");
                        if (compList.Count > 0)
                        {
                            string sCompetitionName = compList[0].Attributes["name"].InnerText;
                            lblInfo.Text = "Information retrieved for: " + sCompetitionName;
                        }
                        //clear data from database
                        await App.Database.ClearScores();
                        SaveXML(xmlString);
                    }
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                    DisplayAlert("Connection Timeout", "Failed to connect with JalvaRia.", "OK");
                    App.Token = "";
                    Navigation.PopAsync();
                    Application.Current.MainPage.Navigation.PushAsync(new TokenPage());
                }
                catch (Exception ex)
                {
                    DisplayAlert("Error", ex.Message, "OK");
                    App.Token = "";
                    Navigation.PopAsync();
                    Application.Current.MainPage.Navigation.PushAsync(new TokenPage());
                }
            }

        }

        private void UdpReceived(object sender, EventArgs e)
        {
        }
    }
}
