/*
 * The user's task entries: search by date, delete by ID, create under a project with a
 * description, and list the materials booked to a task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MobileTime_vNext.Models;

namespace MobileTime_vNext.Services
{
    public interface IUserTaskStore
    {
        Task<List<UserTask>> SearchTasksAsync(string AuthToken, DateTime SearchDate);

        Task<bool> DeleteTasksAsync(string AuthToken, int ID);

        Task<int> CreateTaskAsync(string AuthToken, long ProjectID, string Description);

        Task<List<Material>> GetMaterialsByTaskAsync(string AuthToken, int TaskID);
    }
}
