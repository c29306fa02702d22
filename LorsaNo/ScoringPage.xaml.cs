/*
 * Builds and saves a score-entry form for one target and one competitor. Setting TargetId reads
 * the target's definition from the competition.xml resource and builds one of three layouts: a
 * checkbox per shot for hit/miss, one measurement box for grouping, or a row with a stepper for
 * each scoring area. Every layout binds its controls to EnteredScore objects in scorelist, and the
 * change handlers total that list into lblTotal. Entering a day number loads any stored scores
 * into the same objects, and Submit writes them back through App.Database. TargetId must therefore
 * be set before either of those is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaNo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorsaNo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScoringPage : ContentPage
	{
        /// <summary>
        /// Selects the branches in TxtDayNumber_TextChanged and Submit_Clicked; stays ScoringTarget
        /// if no target is ever matched.
        /// </summary>
        TargetType CurrentTargetType = TargetType.ScoringTarget;
        /// <summary>
        /// Shot limit from the target's shots attribute; 0, including when the attribute is missing
        /// or not a number, turns off the limit check in Submit.
        /// </summary>
        int maxShots = 0;

        /// <summary>
        /// One entry per row of the current layout, shared by the layout's bound controls, the
        /// total handlers, the loader and Submit; it is cleared whenever a new layout is built.
        /// </summary>
        List<EnteredScore> scorelist = new List<EnteredScore>();

        int _targetId = 0;
        public int TargetId
        {
            get => _targetId;
            set
            {
                _targetId = value;
                // The setter rebuilds the form, so assigning a new id also resets scorelist.
                TargetChange(value);
            }
        }

        private void TargetChange(int value)
        {

            Classes.Adhoc adhoc = new Classes.Adhoc();
            string competitionfile = adhoc.GetResourceTextFile("competition.xml");
            
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.LoadXml(competitionfile);
            // Matches on the string form of the id, so targetid="7" matches value 7, but "07" does
            // not.
            var viewXml = xml.GetElementsByTagName("target").Cast<System.Xml.XmlNode>().FirstOrDefault(x => x.Attributes["targetid"].Value == value.ToString());

            // Stays as the title when no target matches, and then no layout is built.
            string detail = "Target Not Found";

            if (viewXml != null)
            {
                detail = viewXml.Attributes["name"]?.InnerText;
                TargetType.TryParse(viewXml.Attributes["targettype"]?.InnerText, out TargetType TT);

                // On a failed parse TryParse writes 0 into maxShots, which disables the limit.
                int.TryParse(viewXml.Attributes["shots"]?.InnerText, out maxShots);

                if (TT == TargetType.HitMiss)
                {
                    CurrentTargetType = TargetType.HitMiss;

                    //attempt to create checkboxes
                    Grid grid = new Grid();
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    int i = 0;

                    scorelist.Clear();

                    // One row per allowed shot; with maxShots 0 the grid has no rows.
                    for (int shtnmbr = 0; shtnmbr < maxShots; shtnmbr++)
                    {

                        EnteredScore Rscore = new EnteredScore();
                        // These synthetic area names are what TxtDayNumber_TextChanged searches
                        // for in the stored Tag, so the two formats must stay in step.
                        Rscore.ScoringArea = $"row{i}";
                        
                        // Every row gets the same value, the target-level score attribute.
                        double.TryParse(viewXml.Attributes["score"]?.InnerText, out double Score);
 
                        Rscore.Score = Score;

                        scorelist.Add(Rscore);

                        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        Label lbl = new Label() { Text = $"Target {shtnmbr+1}", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                        grid.Children.Add(lbl, 0, i);

                        CheckBox chk = new CheckBox()
                        {
                            BindingContext = Rscore
                        };
                        chk.SetBinding(CheckBox.IsCheckedProperty, "HasHit", BindingMode.TwoWay);
                        // Recomputes from the whole list instead of adjusting by the changed row;
                        // with a score of 5 and three boxes checked, the total is 15.
                        chk.CheckedChanged += (sender, e) =>
                        {
                            double totalscore = 0;
                            foreach (EnteredScore sc in scorelist)
                            {
                                if (sc.HasHit)
                                    totalscore += sc.Score;
                            }

                            lblTotal.Text = $"Total Score: {totalscore}";
                        };
                        grid.Children.Add(chk, 1, i);

                        i++;
                    }

                    scoreHolder.Children.Add(grid);
                }
                else if (TT == TargetType.Grouping)
                {
                    CurrentTargetType = TargetType.Grouping;
                    Grid grid = new Grid();

                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    scorelist.Clear();

                    // A single entry holds the typed measurement in Score; its ScoringArea is left
                    // unset.
                    EnteredScore Rscore = new EnteredScore();
                    Rscore.TargetId = TargetId;
                    scorelist.Add(Rscore);

                    Label lblMeasurement = new Label() { Text = "Measurement" };
                    grid.Children.Add(lblMeasurement, 0, 0);

                    Entry txt = new Entry()
                    {
                        Keyboard = Keyboard.Numeric,
                        BindingContext = Rscore
                    };
                    txt.SetBinding(Entry.TextProperty, "Score", BindingMode.TwoWay);

                    grid.Children.Add(txt, 1, 0);

                    scoreHolder.Children.Add(grid);
                }
                else if (TT == TargetType.ScoringTarget)
                {

                    CurrentTargetType = TargetType.ScoringTarget;

                    // Each area child element becomes one row carrying its own name and score
                    // value.
                    var shots = viewXml.SelectNodes("area");

                    //attempt to create scoring boxes

                    Grid grid = new Grid();
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180, GridUnitType.Absolute) });

                    int i = 0;

                    scorelist.Clear();

                    foreach (System.Xml.XmlNode shot in shots)
                    {
                        EnteredScore Rscore = new EnteredScore();
                        Rscore.ScoringArea = shot.Attributes["name"].Value;
                        double.TryParse(shot.Attributes["score"].Value, out double Score);

                        Rscore.Score = Score;

                        scorelist.Add(Rscore);

                        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        Label lblArea = new Label() { Text = Rscore.ScoringArea, HorizontalTextAlignment=TextAlignment.Center, VerticalTextAlignment=TextAlignment.Center };
                        grid.Children.Add(lblArea, 0, i);
                        
                        Label lbl = new Label() { BindingContext = Rscore, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                        lbl.SetBinding(Label.TextProperty, "Shots");

                        grid.Children.Add(lbl, 1, i);

                        Frame frame = new Frame()
                        {
                            BorderColor = Color.White,
                            BackgroundColor = Color.Transparent
                        };

                        // Added to the same cell as the shots label, so it draws a border around
                        // the count.
                        grid.Children.Add(frame, 1, i);

                        // The arguments are the range 0 to 999, a start of 0 and a step of 1;
                        // Value is bound two-way to Shots.
                        Stepper step = new Stepper(0, 999, 0, 1)
                        {
                            BindingContext = Rscore
                        };
                        step.SetBinding(Stepper.ValueProperty, "Shots", BindingMode.TwoWay);
                        // Totals score times shots across all areas; for example, an area worth 10
                        // with 2 shots plus an area worth 5 with 1 shot gives 25.
                        step.ValueChanged += (sender, e) =>
                        {
                            double totalscore = 0;
                            foreach (EnteredScore sc in scorelist)
                            {
                                totalscore += sc.Score * sc.Shots;
                            }
                               
                            lblTotal.Text = $"Total Score: {totalscore}";
                        };

                        step.WidthRequest = 180;
                        step.HorizontalOptions = LayoutOptions.Center;

                        grid.Children.Add(step, 2, i);

                        i++;
                    }

                    scoreHolder.Children.Add(grid);

                }
                
            }

            Title = "Selected Target: " + detail;

        }

        public ScoringPage ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Runs on every keystroke, so partial numbers are looked up too. It names the competitor
        /// from the XML and reloads that competitor's stored scores for the current target into the
        /// existing rows.
        /// </summary>
        private void TxtDayNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            string competitornumber = ((Entry)sender).Text.Trim();

            Classes.Adhoc adhoc = new Classes.Adhoc();
            string competitionfile = adhoc.GetResourceTextFile("competition.xml");

            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.LoadXml(competitionfile);
            var viewXml = xml.GetElementsByTagName("competitor").Cast<System.Xml.XmlNode>().FirstOrDefault(x => x.Attributes["daynumber"].Value == competitornumber);
            
            if (viewXml == null)
            {
                lblUser.Text = $"Competitor {competitornumber} not on list";
            }
            else
            {
                string competitorname = viewXml.Attributes["name"].Value;
                lblUser.Text = "Scores for: " + competitorname;
            }

            int daynmbr = 0;
            // A non-numeric entry leaves daynmbr at 0, and the database is then queried with day
            // number 0.
            int.TryParse(competitornumber, out daynmbr);

            var entries = App.Database.GetScores(daynmbr, TargetId);

            foreach (EnteredScore score in scorelist)
            {
                // Each row is reset first, so values from the previous competitor don't carry over
                // when nothing is stored.
                score.ID = 0;
                score.Shots = 0;
                score.TargetId = TargetId;
                score.DayNumber = daynmbr;
                score.HasHit = false;

                if (CurrentTargetType == TargetType.HitMiss)
                {
                    // Hit/miss results are stored as one record whose Tag joins the hit rows, such
                    // as "|row0||row2|"; only the first stored entry is checked.
                    if (entries.Count > 0 && entries.First().Tag?.Contains($"|{score.ScoringArea}|") == true)
                    {
                        score.HasHit = true;
                    }
                }
                else
                {
                    // Matches stored rows by area name and copies the stored ID, so a later save
                    // refers to that stored record.
                    var foundEntry = entries.FirstOrDefault(x => x.ScoringArea == score.ScoringArea);

                    if (foundEntry != null)
                    {
                        score.Shots = foundEntry.Shots;
                        score.ID = foundEntry.ID;
                    }

                    // A grouping entry shows the stored measurement, or 0 when none is stored.
                    if (CurrentTargetType == TargetType.Grouping)
                        score.Score = foundEntry?.Score ?? 0;
                }
            }
        }

        /// <summary>
        /// Checks the input, then saves the rows for the competitor entered and clears the form for
        /// the next one.
        /// </summary>
        private async void Submit_Clicked(object sender, EventArgs e)
        {
            //make sure competitor is entered
            if (txtDayNumber.Text == null || txtDayNumber.Text.Trim() == String.Empty)
            {
                DisplayAlert("Day Number", "Please enter a day number!", "OK");
                txtDayNumber.Focus();
                return;
            }

            // Sums the Shots counts in the rows; with a limit of 5, steppers at 3 and 3 give 6,
            // and the save is refused.
            if (maxShots > 0)
            {
                int totalshts = 0;

                foreach (EnteredScore s in scorelist)
                {
                    totalshts += s.Shots;
                }

                if (totalshts > maxShots)
                {
                    DisplayAlert("Maximum Shots", $"There is more than {maxShots} shots!", "OK");
                    return;
                }
            }
                
            // A hit/miss result is collapsed into one record instead of a record per row.
            if (CurrentTargetType == TargetType.HitMiss)
            {
                EnteredScore RS = new EnteredScore();

                foreach (EnteredScore sc in scorelist)
                {
                    // Every row was given the same day number by TxtDayNumber_TextChanged, so
                    // taking it from each row in turn gives the same value.
                    RS.DayNumber = sc.DayNumber;
                    RS.TargetId = TargetId;

                    if (sc.HasHit)
                    {
                        // Adds up the scores of hit rows and counts them as shots. The Tag entries
                        // written here are the format that TxtDayNumber_TextChanged parses.
                        RS.Score += sc.Score;
                        RS.Shots++;
                        RS.Tag = RS.Tag + "|" + sc.ScoringArea + "|";
                    }
                }

                var entries = App.Database.GetScores(RS.DayNumber, RS.TargetId);

                if (entries.Count > 0)
                {
                    // Reuses the ID of the first stored entry, the same entry the loader reads
                    // back.
                    RS.ID = entries.First().ID;
                }

                await App.Database.SaveScoreAsync(RS);

            } else
            {
                //save each score
                foreach (EnteredScore sc in scorelist)
                {
                    // Each row carries the ID copied by the loader, or 0 if none was found.
                    await App.Database.SaveScoreAsync(sc);
                }
            }


            //clear day number and focus so can quickly enter next competitors scores
            txtDayNumber.Text = String.Empty;
            // Setting Text raises TextChanged, so the rows are reset before the next competitor is
            // entered.
            txtDayNumber.Focus();
        }

    }
}
