/*
 * The user's task entries on the legacy service: search by day, delete, create under a project,
 * and the materials booked to a task.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using MobileTime_vNext.Models;
using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Services
{
    /// <summary>
    /// Each operation builds a query with LegacyService.Query and answers an empty list, false or
    /// -1 when the call fails.
    /// </summary>
    public class UserTaskStore : BaseViewModel, IUserTaskStore
    {
        string Logger = "MobileTime_vNext.Services.UserTaskStore";

        public async Task<List<UserTask>> SearchTasksAsync(string AuthToken, DateTime SearchDate)
        {
            List<UserTask> Tasks = new List<UserTask>();
            try
            {
                // Only year, month and day are sent. The time of day in SearchDate is dropped, so
                // any moment of one day gives the same query.
                foreach (DataRow dr in await LegacyService.GetRowsAsync(LegacyService.Query("SearchTasks", "PWDToken", AuthToken, "SearchDate", SearchDate.ToString("yyyy-MM-dd"))))
                {
                    // StartTime and EndTime go through ToDateTime, so DBNull becomes null. A
                    // DBNull ID or TaskID throws and ends the loop, leaving only the tasks already
                    // read. DBNull text becomes empty.
                    Tasks.Add(new UserTask()
                    {
                        ID = Convert.ToInt32(dr["ID"]),
                        TaskID = Convert.ToInt32(dr["TaskID"]),
                        StartTime = LegacyService.ToDateTime(dr["StartTime"]),
                        EndTime = LegacyService.ToDateTime(dr["EndTime"]),
                        TaskDescription = dr["TaskDescription"].ToString(),
                        WorkDone = dr["WorkDone"].ToString(),
                        Customer = dr["Customer"].ToString(),
                        Lunch = dr["Lunch"].ToString(),
                        Materials = dr["Materials"].ToString()
                    });
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(SearchTasksAsync), ex.Message);
            }
            return Tasks;
        }

        public async Task<bool> DeleteTasksAsync(string AuthToken, int ID)
        {
            bool returnValue = false;
            try
            {
                // A missing element gives null and so false, and "true" in any case gives true.
                // Any other text throws and leaves false.
                returnValue = Convert.ToBoolean(await LegacyService.GetScalarAsync(LegacyService.Query("DeleteTask", "PWDToken", AuthToken, "ID", ID), "boolean"));
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(DeleteTasksAsync), ex.Message);
            }
            return returnValue;
        }

        public async Task<int> CreateTaskAsync(string AuthToken, long ProjectID, string Description)
        {
            int returnValue = -1;
            try
            {
                // The reply is read as Int32: a missing "int" element gives "-1". A number beyond
                // the Int32 range, such as 3000000000, throws OverflowException and is logged, so
                // the answer is -1.
                returnValue = Convert.ToInt32(await LegacyService.GetScalarAsync(LegacyService.Query("CreateTask", "PWDToken", AuthToken, "ProjectID", ProjectID, "Description", Description), "int") ?? "-1");
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(CreateTaskAsync), ex.Message);
            }
            return returnValue;
        }

        public async Task<List<Material>> GetMaterialsByTaskAsync(string AuthToken, int TaskID)
        {
            List<Material> Materials = new List<Material>();
            try
            {
                foreach (DataRow dr in await LegacyService.GetRowsAsync(LegacyService.Query("GetMaterialsByTask", "PWDToken", AuthToken, "TaskID", TaskID)))
                {
                    // UserID is kept as text, unlike ID. A DBNull ID ends the loop with the
                    // materials read so far.
                    Materials.Add(new Material() { ID = Convert.ToInt32(dr["ID"]), Materials = dr["Materials"].ToString(), UserID = dr["UserID"].ToString() });
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(GetMaterialsByTaskAsync), ex.Message);
            }
            return Materials;
        }
    }
}
