using System.ComponentModel;
using SQLite;

namespace LorsaNo.Models
{
	/// <summary>
	/// One score entered for a competitor on a target. The scoring page binds its controls to
	/// Score, Shots and HasHit, so those raise PropertyChanged.
	/// </summary>
	public class EnteredScore : INotifyPropertyChanged
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		public int TargetId { get; set; }
		public int DayNumber { get; set; }
		public string ScoringArea { get; set; }
		public string Tag { get; set; }

		double score;
		public double Score
		{
			get => score;
			set { score = value; OnPropertyChanged(nameof(Score)); }
		}

		int shots;
		public int Shots
		{
			get => shots;
			set { shots = value; OnPropertyChanged(nameof(Shots)); }
		}

		bool hasHit;
		public bool HasHit
		{
			get => hasHit;
			set { hasHit = value; OnPropertyChanged(nameof(HasHit)); }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
