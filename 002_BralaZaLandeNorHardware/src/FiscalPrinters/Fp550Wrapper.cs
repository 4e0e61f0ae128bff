using System;

namespace BralaZa.LandeNor.Hardware.FiscalPrinters
{
    /// <summary>
    /// Thin pass-through over the fiscal driver: no method checks or converts results, so callers
    /// must read the returned status strings themselves.
    /// </summary>
    internal class Fp550Wrapper
    {
        /// <summary>
        /// Holds the single driver instance; each call below is forwarded to it, so all wrapper
        /// methods share one connection state.
        /// </summary>
        private readonly dynamic _comInterop;
        private Type dllType;

        public Fp550Wrapper()
        {
            // Passing true makes a missing or unregistered ProgID throw here, so a wrapper never
            // exists without a driver object behind it.
            dllType = Type.GetTypeFromProgID("fp550.dll", true);
            // Every call below is bound at run time through dynamic, so a misspelled member name
            // or wrong argument type only fails when that method is called.
            _comInterop = Activator.CreateInstance(dllType);
        }

        /// <summary>
        /// Prisijungimas prie FP
        /// </summary>
        /// <param name="port">port= 0 – fiskalinio prietaiso paieška automatinis prisijungimas, port= 1..20 – com portas prie kurio prijungtas prietaisas, ar 30 – USB prietaisui</param>
        /// <param name="parameters">"" – tikslinti prietaiso parametrus nl. adresą</param>
        /// <returns>OK - jei viskas gerai, FAIL0 - klaida</returns>
        public string Open(int port, string parameters)
        {
            // The returned dynamic value is converted to string on return; a driver result of
            // another type throws a runtime binder exception here.
            return _comInterop.Open(port, parameters);
        }

        /// <summary>
        /// Paruošimas darbui
        /// </summary>
        /// <returns>Rodo, ar veikia ir yra ryšys</returns>
        public bool Init()
        {
            return _comInterop.Init();
        }

        public string Cmdline(int command, string parameters)
        {
            return _comInterop.Cmdline(command, parameters);
        }

        /// <summary>
        /// Apmokėjimas
        /// </summary>
        /// <param name="p">Apmokėjimas</param>
        /// <param name="n">Grąžinama suma</param>
        /// <param name="d">Nuolaida</param>
        /// <param name="c">2-asis apmokėjimas</param>
        /// <returns>Ką reikėjo grąžinti Brw7dNpa00,0</returns>
        public string CmdPay(float p, float n, float d, float c)
        {
            // The float arguments go out through late binding, so the driver receives them as
            // float, not decimal or double; use the string overload below when exact cents matter.
            return _comInterop.Cmdpay(p, n, d, c);
        }

        public string CmdPay(string p, string n, string d, string c)
        {
            // Same driver method as the float overload; the runtime binder picks the COM overload
            // from the string types, so the text is passed through unchanged.
            return _comInterop.Cmdpay(p, n, d, c);
        }

        /// <summary>
        /// Suformuoja periodinę Z ataskaitą
        /// </summary>
        public string CmdPVM()
        {
            return _comInterop.Cmdpvm();
        }

        public string Versija()
        {
            return _comInterop.Versija();
        }

        public string Status(int statNr)
        {
            return _comInterop.Status(statNr);
        }

        /// <summary>
        /// Tinkamos jau esančios tvarkos uždarymas
        /// </summary>
        public string Close()
        {
            // The driver object itself stays alive after Close, since the wrapper never releases
            // it.
            return _comInterop.Close();
        }

        #region Paslaugos

        public string BankasInit(string bank)
        {
            return _comInterop.BankasInit(bank);
        }

        public string BankasCardRead(string bank)
        {
            return _comInterop.BankasCardRead(bank);
        }

        public string BankasLastCard(string bank)
        {
            return _comInterop.BankasLastCard(bank);
        }

        public string BankasClose(string bank)
        {
            return _comInterop.BankasClose(bank);
        }

        public string BankasOpen(string bank)
        {
            return _comInterop.BankasOpen(bank);
        }

        /// <summary>
        /// Bankinė pardavimo operacija
        /// </summary>
        /// <param name="transactionId">numatomas numeris einamos transakcijos Id</param>
        /// <param name="cardnr">nesvarbu, gražins terminalas</param>
        /// <param name="paySum">mokėjimo suma, lt su centais, tačkė atskirta</param>
        /// <param name="moneyOutSum">grąžinamų pinigų suma lt su centais, tačkė atskirta</param>
        /// <param name="cType">kortelės tipas - DNW, Visa, MasterCard, Maestro, American Express, Americani Express</param>
        public string BankasSale(int transactionId, string cardnr, decimal paySum, decimal moneyOutSum, string cType)
        {
            // The decimal sums are handed to the driver as they are, with no rounding or
            // formatting applied.
            return _comInterop.BankasSale(transactionId, cardnr, paySum, moneyOutSum, cType);
        }

        /// <summary>
        /// Bankinė operacija - operacijos anuliavimas nenuskaičius čekio 
        /// </summary>
        /// <param name="transactionId">STRING 6 - pardavimo operacijos Nr</param>
        public string BankasStan(string transactionId)
        {
            return _comInterop.BankasStan(transactionId);
        }

        /// <summary>
        /// Bankinė operacija - klientui išspausdinamas pirkimo kvitas
        /// </summary>
        /// <param name="transactionId">int 12 - pardavimo operacijos Id</param>
        public string BankasReceipt(int transactionId, string bank)
        {
            return _comInterop.BankasReceipt(transactionId, bank);
        }

        /// <summary>
        /// Bankinė operacija - grąžinimas
        /// </summary>
        /// <param name="transactionId">int 18 - numeris originalios operacijos Id</param>
        /// <param name="sum">las18,2 grąžinimo suma</param>
        public string BankasReversal(long transactionId, string bank, decimal sum)
        {
            // The long id and decimal sum are forwarded unchanged; range limits on either are left
            // to the driver.
            return _comInterop.BankasReversal(transactionId, bank, sum);
        }

        /// <summary>
        /// Bankinė operacija - nuskaito paskutines transakcijos informacija (pardavimo operacijos čekio informacija)
        /// </summary>
        /// <param name="transactionId">int 12 - transakcijos Id</param> 
        /// <param name="param">(-1;0;1;2) – parametro reikšmė: -1 – tik paskutinė transakcijos informacija, 0 - P ir E -su spausdinimu, 1 - 2P ir 2E 2-ame lange su spausdinimu, o 2- 2P ir 2E 2-ame lange be atspausdinimo</param>
        public string BankasReceiptInfo(int transactionId, int param, string bank)
        {
            return _comInterop.BankasReceiptInfo(transactionId, param, bank);
        }

        /// <summary>
        /// Bankinė operacija - spausdina kasos čekio likusią dalį, jei dar nebaigta spausdinti
        /// </summary>
        /// <param name="transactionId">ilgas G 12 - transakcijos Id</param>
        /// <param name="param">int 1 - parametro reikšmė: -1 – tik paskutinė transakcijos informacija, 0 - 2P ir 2E pradžia ir viršus, 1 - tik 2P ir 2E</param>
        public string BankasReceiptInfoPrint(long transactionId, int param, string bank)
        {
            return _comInterop.BankasReceiptInfoPrint(transactionId, param, bank);
        }

        /// <summary>
        /// Bankinė operacija
        /// </summary>
        /// <param name="daySum">STRING 6 - Z ataskaitų suma diena/laikas. Arba Nulis, jei pirma ataskaita</param>
        /// <param name="voidSum">STRING 6 - Visų Z ataskaitų anuliavimų suma. Nulis, jei pirma ataskaita</param>
        public string BankasReconcilation(string daySum, string voidSum, string bank)
        {
            // The driver member is spelled BankasReconciliation while this wrapper keeps the name
            // BankasReconcilation; renaming either side breaks the call at run time, not at
            // compile time.
            return _comInterop.BankasReconciliation(daySum, voidSum, bank);
        }

        /// <summary>
        /// Bankinė operacija - suma nuo Z ataskaitos arba visa suma 
        /// </summary>
        /// <param name="transactionId">12 - transakcijos Id</param> 
        public string BankasSum(int transactionId, string bank)
        {
            return _comInterop.BankasSum(transactionId, bank);
        }

        /// <summary>
        /// Paleidžiamas pranešimų loopas, kuris parodo tekstą tiek, kiek nurodyta trukmėje. Sustabdoma AutoDisplayExit(). Kasos veikimui pranešimai neturi įtakos.
        /// </summary>
        public string AutoDisplay(string text, decimal duration)
        {
            // Returns at once while the display loop keeps running, so AutoDisplayExit is needed
            // to stop it early.
            return _comInterop.AutoDisplay(text, duration);
        }

        public string AutoDisplayExit()
        {
            return _comInterop.AutoDisplayExit();
        }


        #endregion
    }
}
