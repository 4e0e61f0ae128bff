using System;
using System.Collections.Generic;
using BralaZa.LandeNor.Hardware.Common;

namespace BralaZa.LandeNor.Hardware.FiscalPrinters
{
    /// <summary>
    /// Абстрактный класс управления устройствами
    /// </summary>
    public abstract class FiscalPrinterManagerBase :DeviceManagerBase
    {
      
        /// <summary>
        /// Кассир
        /// </summary>
        public static String CashierName = "";
        /// <summary>
        /// Пароль кассира
        /// </summary>
        public static String CashierPassword = "30";
       

        





       

        /// <summary>
        /// Флаг доступа к порту
        /// </summary>
        bool PortAccess { get; set; }



        /// <summary>
        /// Код ошибки
        /// </summary>
        public static string Error { get; set; }


        /// <summary>
        /// Конструктор
        /// </summary>
        protected FiscalPrinterManagerBase() 
        {
           
        }



        /// <summary>
        /// Проверка соединения с ФРом
        /// </summary>
        /// <returns>Результат выполнения запроса к ФР</returns>
        public abstract bool CheckConnectionToFP();

        /// <summary>
        /// Проверка наличия бумаги в ФР
        /// </summary>
        /// <returns>Признак наличия бумаги</returns>
        public abstract bool IsPaperPresent();
        /// <summary>
        /// Установка кассира по умолчанию для кассового аппарата
        /// </summary>
        /// <param name="cashierName"></param>
        public abstract void SetCashierName(String cashierName);


        /// <summary>
        /// Возврат
        /// </summary>
        /// <param name="buyReturn">Данные возврата</param>
        /// <returns></returns>
        public abstract void Return(BuyReturn buyReturn);

        /// <summary>
        /// Печать ZReport
        /// </summary>
        /// <param name="cashierName">Логин кассира</param>
        /// <param name="cashierPwd">Пароль кассира</param>
        public abstract void PrintZReport(string cashierName = null, string cashierPwd = null);

        /// <summary>
        /// Печать XReport
        /// </summary>
        /// <param name="cashierName">Логин кассира</param>
        /// <param name="cashierPwd">Пароль кассира</param>
        public abstract void PrintXReport(string cashierName = null, string cashierPwd = null);

        /// <summary>
        /// Печать фискального документа
        /// </summary>
        public abstract void PrintFiscalDocument(FiscalCheck check);

        /// <summary>
        /// Печать фискального документа
        /// </summary>
        public abstract void PrintFiscalDocument(FiscalCheck check, int password);


        /// <summary>
        /// Печать нефискального документа
        /// </summary>
        public abstract void PrintNonFiscalDocument(FiscalCheck check);

        /// <summary>
        /// Печать нефискального документа
        /// </summary>
        public abstract void PrintNonFiscalDocumentBankCheck(string check);

        /// <summary>
        /// Внесение наличных денежных средств
        /// </summary>
        /// <param name="summ"></param>
        public abstract void InsertCash(decimal summ, string cashierName = null, string cashierPwd = null);

        /// <summary>
        /// Изъятие наличных денежных средств
        /// </summary>
        /// <param name="summ"></param>
        public abstract void RemoveCash(decimal summ, string cashierName = null, string cashierPwd = null);

        /// <summary>
        /// Установка заголовка чека
        /// </summary>
        /// <param name="headerLines"></param>
        public abstract void SetCheckHeader(List<string> headerLines, Boolean printBorder);

        /// <summary>
        /// Печать нижнего колонтитула в чеке (рекламный текст)
        /// </summary>
        /// <param name="footerLines"></param>
        public abstract void SetCheckFooter(List<string> footerLines);

        /// <summary>
        /// Получение списка подключенных к компьютеру ФР, банковских терминалов по внутреннему протоколу Верифона и ФР, работающих по протоколу ШТРИХ-М FPU (FPService)
        /// </summary>
        /// <returns>Список строк подключенных устройств</returns>
        public abstract List<String> GetDeviceList();

        /// <summary>
        /// Печать произвольного нефискального документа
        /// </summary>
        /// <param name="rows">Строки документа</param>
        public abstract void PrintArbitraryNonFiscalDocument(List<String> rows);


        /// <summary>
        /// Смена отделов в ККТ
        /// </summary>
        /// <param name="deps">Список отделов</param>
        public abstract void SetDepartaments(List<Departament> deps);
        /// <summary>
        /// Смена товаров и услуг в ККТ по отделу 
        /// </summary>
        /// <param name="arts">Список объектов</param>
        /// <param name="DepNum">Код отдела</param>
        public abstract void SetArts(List<Art> arts, int DepNum);

        /// <summary>
        /// Отмена текущего документа
        /// </summary>
        /// <param name="errorCode">Код ошибки</param>
        public abstract void CancelDocument(int errorCode = 0);
        /// <summary>
        /// Освобождаем устройство
        /// </summary>
        public abstract void ReleaseDevice();

       

        /// <summary>
        /// Выполненно ли открытие дня
        /// </summary>
        /// <returns></returns>
        public abstract bool DayOpened();

        /// <summary>
        /// Создание строки для печати в нефискальном документе продажи товара/услуги
        /// </summary>
        /// <param name="row">Описание товара/услуги</param>
        /// <returns>строка для печати на КЛ</returns>
        protected String CreateSaleItemString(CheckRow row)
        {

            // Example: price 12.50, quantity 3 and unit "pcs" give "Name  12.50x3pcs  37.50"; the
            // total is computed in double, so a decimal price loses exactness before it is
            // formatted.
            return String.Format("{0}  {1:f2}x{2}{3}  {4:f2}", row.GoodsName, row.Price, row.Qty, row.CountUnit, row.Qty * (double)row.Price);
        }

        /// <summary>
        /// Overwrites any earlier FreeField text on the row instead of appending to it.
        /// </summary>
        private void AddExecutorInfo(ref CheckRow row, String executorName)
        {
            HardwareLog.Logger.Info("Фискальник База. Добавление информации об исполнителе {0}", executorName);
            row.FreeField = String.Format("Исполнитель: {0}", executorName);
        }

        /// <summary>
        /// Drivers that can open a shift override this; the base only returns a message and never
        /// throws, so callers must check the text rather than catch an exception.
        /// </summary>
        public virtual string OpenShift(string cashierName) 
        {
            return "Не реализованно для данного драйвера ФР";
        }



        /// <summary>
        /// The base connect is a no-op, so a subclass that does not override it reports success
        /// without opening any port.
        /// </summary>
        public override void ConnectToDevice(string cashier, string password, string portName, int index)
        {
           
        }

        /// <summary>
        /// Kept for subclasses' per-device state; nothing in the base reads or writes these values.
        /// </summary>
        private int CurrentDeviceIndex { get; set; }
        private bool DeviceEnabled { get; set; }
        private string ErrorString { get; set; }
        private int ResultCode { get; set; }
    }

}
