/*
 * Expenses against a task: create one with vendor, invoice number, receipt amount, gallons,
 * mileage and an integer type; delete one by ID; upload a receipt image by expense ID.
 */
using System.Threading.Tasks;

namespace MobileTime_vNext.Services
{
    public interface IExpenseStore<Expense>
    {
        Task<long> CreateExpense(string PWDToken,
            long TaskID,
            string VendorName,
            string VendorInvoiceNbr,
            double ReceiptAmt,
            double Gallons,
            int Mileage,
            int Expensetype);
        
        Task<long> DeleteExpense(string PWDToken,
            long ExpenseID);


        Task<bool> UploadExpenseImage(string PWDToken, byte[] ExpenseImage, long ExpenseID);
    }
}
