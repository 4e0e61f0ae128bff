/*
 * Turns a command's parameters into an active barcode record and inserts it into the local SQLite
 * store unless it is already present. "Number" is copied as is, while "DateTill" and "DateFrom" go
 * through DateTime.Parse. A missing or unparsable date is logged and the command is abandoned, so
 * nothing is written.
 */
using BralaZa.ACSAgent.Data;
using BralaZa.ACSAgent.Log;
using System;
using System.Collections.Specialized;

namespace BralaZa.ACSAgent.TCP.Commads
{
    public class AddBarcodeToLocalDBCommand : CommandBase
    {
        public const string CommandToken = "AddBarcodeToLocalDB";

        protected override void ExecuteInternal(StringDictionary parameters)
        {
            BarcodeData barcodeData = null;
            try
            {
                barcodeData = new BarcodeData()
                {
                    Number = parameters["Number"],
                    DateTill = DateTime.Parse(parameters["DateTill"]),
                    DateFrom = DateTime.Parse(parameters["DateFrom"]),
                    IsActive = true
                };
                // PassQty is taken from settings only when multiple passes are off; otherwise it
                // keeps BarcodeData's default.
                if (!SettingsData.Instant.IsMultiplyPass)
                {
                    barcodeData.PassQty = SettingsData.Instant.PassQty;
                }
            }
            catch (Exception ex)
            {
                ACSAgentLog.Logger.Error(ex, "Ошибка при обработке параметров команды, добавления штрих-кода в локальную базу!");
                return;
            }

            // The duplicate check runs first, so sending the same barcode twice stores it once.
            if (!SQLiteProvider.IsBacodeAlreadyPresentInDB(barcodeData))
            {
                SQLiteProvider.AddBarcodeToDB(barcodeData);
            }
        }
    }
}
