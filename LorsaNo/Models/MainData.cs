/*
 * Server address, server name and device name stored as one SQLite row.
 */
using SQLite;

namespace LorsaNo.Models
{
	public class MainData
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		public string ServerIP { get; set; }
		public string ServerName { get; set; }
		public string DeviceName { get; set; }

		public MainData()
		{
		}

	}
}
