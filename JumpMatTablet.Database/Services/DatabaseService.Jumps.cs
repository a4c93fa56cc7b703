/*
 * Loads the Jump rows whose TestId is among the given test ids, returning an empty list when there
 * is no connection or the ids are null.
 */
using System.Collections.Generic;
using System.Linq;
using JumpMatTablet.Database.Models;

namespace JumpMatTablet.Database.Services
{
    public partial class DatabaseService
    {
        private IEnumerable<Jump> GetJumpsForTests(IEnumerable<int> test_ids)
        {
            IEnumerable<Jump> returned_value = new List<Jump>();
            if (HasConnection && null != test_ids)
            {
                var ids = test_ids.ToList();
                returned_value = m_connection.Table<Jump>().Where(j => ids.Contains(j.TestId)).ToList();
            }

            return returned_value;
        }
    }
}
