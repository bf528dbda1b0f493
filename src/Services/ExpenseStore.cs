/*
 * Expenses against a task on the legacy service, and their receipt images, sent as a form post.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using MobileTime_vNext.Models;
using MobileTime_vNext.ViewModels;

namespace MobileTime_vNext.Services
{
    /// <summary>
    /// CreateExpense and DeleteExpense go through Send and answer a long, -1 on failure. The image
    /// upload is a form post answered by a "boolean" element.
    /// </summary>
    public class ExpenseStore : BaseViewModel, IExpenseStore<ExpenseType>
    {
        string Logger = "MobileTime_vNext.Services.ExpenseStore";

        public async Task<long> CreateExpense(string PWDToken, long TaskID, string VendorName, string VendorInvoiceNbr, double ReceiptAmt, double Gallons, int Mileage, int Expensetype)
        {
            // Amounts and gallons are doubles that Query writes in invariant culture, so 12.5
            // stays "12.5" even where the device uses a decimal comma.
            return await Send(LegacyService.Query("CreateExpense", "PWDToken", PWDToken, "TaskID", TaskID, "VendorName", VendorName, "VendorInvoiceNbr", VendorInvoiceNbr,
                "ReceiptAmt", ReceiptAmt, "Gallons", Gallons, "Mileage", Mileage, "ExpenseType", Expensetype));
        }

        public async Task<long> DeleteExpense(string PWDToken, long ExpenseID)
        {
            return await Send(LegacyService.Query("DeleteExpense", "PWDToken", PWDToken, "ExpenseID", ExpenseID));
        }

        public async Task<bool> UploadExpenseImage(string PWDToken, byte[] ExpenseImage, long ExpenseID)
        {
            bool returnValue = false;
            try
            {
                using (var form = new MultipartFormDataContent())
                {
                    // A null token is sent as an empty field, since StringContent needs a string.
                    form.Add(new StringContent(PWDToken ?? ""), "PWDToken");
                    form.Add(new StringContent(ExpenseID.ToString()), "ExpenseID");
                    // The image part carries the file name "receipt". A null ExpenseImage throws
                    // here, and the method answers false.
                    form.Add(new ByteArrayContent(ExpenseImage), "ExpenseImage", "receipt");
                    // With content given, GetScalarAsync posts to "UploadExpenseImage" instead of
                    // sending a GET. A missing element gives null, which Convert.ToBoolean turns
                    // into false; text other than true or false throws and also ends as false.
                    returnValue = Convert.ToBoolean(await LegacyService.GetScalarAsync("UploadExpenseImage", "boolean", form));
                }
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, nameof(UploadExpenseImage), ex.Message);
            }
            return returnValue;
        }

        async Task<long> Send(string methodAndQuery)
        {
            long returnValue = -1;
            try
            {
                // A reply without a "long" element falls back to "-1". Non-numeric text throws and
                // is caught, so the answer is -1 either way.
                returnValue = Convert.ToInt64(await LegacyService.GetScalarAsync(methodAndQuery, "long") ?? "-1");
            }
            catch (Exception ex)
            {
                ActivityLogger.WriteError("High", Logger, methodAndQuery.Split('?')[0], ex.Message);
            }
            return returnValue;
        }
    }
}
