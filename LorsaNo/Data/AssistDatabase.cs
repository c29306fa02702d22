/*
 * Stores entered scores and the main settings record in a SQLite file through an async connection,
 * while several reads block on the result so callers get plain values. Both tables are created in
 * the constructor, before any other call can run. Saves insert when ID is 0 and update otherwise.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using SQLite;
using LorsaNo.Models;

namespace LorsaNo.Data
{
    public class AssistDatabase
    {
        private readonly SQLiteAsyncConnection _database;

        public AssistDatabase(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath);
            _database.CreateTableAsync<EnteredScore>().Wait();
            _database.CreateTableAsync<MainData>().Wait();
        }

		public MainData GetMainData()
		{
			// Returns null when no row has been saved yet.
			return _database.Table<MainData>().FirstOrDefaultAsync().Result;
		}

		public Task<int> SaveMainDataAsync(MainData data)
		{
			if (data.ID != 0)
			{
				return _database.UpdateAsync(data);
			}
			else
			{
				return _database.InsertAsync(data);
			}
		}

		public Task<int> ClearScores()
		{
			return _database.DeleteAllAsync<EnteredScore>();
		}

        public List<EnteredScore> GetScores(int dayNumber, int targetId)
        {
            // Filters on both day and target in the query, so only rows matching both are
            // returned.
            return _database.Table<EnteredScore>().Where(x => x.DayNumber == dayNumber && x.TargetId == targetId).ToListAsync().Result;
        }

        public List<EnteredScore> GetScores()
        {
            return _database.Table<EnteredScore>().ToListAsync().Result;
        }

		public Task<int> SaveScoreAsync(EnteredScore score)
		{
			if (score.ID != 0)
			{
				return _database.UpdateAsync(score);
			}
			else
			{
				return _database.InsertAsync(score);
			}
		}
    }
}
