/*
 * One expense type: its number as the expense service stores it and its display name.
 */
namespace MobileTime_vNext.Models
{
    public class ExpenseType
    {
        public int IX_ExpenseType { get; set; }
        public string Name { get; set; }
    }
}
