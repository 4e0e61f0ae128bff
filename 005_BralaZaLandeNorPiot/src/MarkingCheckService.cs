/*
 * Turns a Base64 marking code into a sale decision. CheckAsync sends the code online or offline
 * through TspiotEspClient, reads the first response block, updates the shared EmergencyState from
 * the status code or a transport failure, and passes ordinary results to BuildResult. BuildResult
 * applies the offline shortcut or a fixed sequence of online checks, ending in price floors and a
 * suggested price. Timeouts, HTTP failures and TspiotEspException become a failed
 * MarkingCheckResult; other exception types are not caught.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace BralaZa.LandeNor.Piot
{
    public class MarkingCheckService
    {
        private readonly TspiotEspClient _client;

        public MarkingCheckService(TspiotEspClient client)
        {
            _client = client;
        }

        public async Task<MarkingCheckResult> CheckAsync(string cis, decimal salePrice, bool forceOffline = false)
        {
            try
            {
                // forceOffline picks the checkoffline endpoint; in both cases exactly one code is
                // sent, and only the first block and first code of the reply are read.
                var response = forceOffline
                    ? await _client
                        .CheckCodesOfflineAsync(new[] {
                            new TspiotCodeRequest { Cis = cis }
                        })
                        .ConfigureAwait(false)
                    : await _client
                        .CheckCodesAsync(new[] {
                            new TspiotCodeRequest { Cis = cis }
                        })
                        .ConfigureAwait(false);

                // A null body, a null list or an empty list all end in the same failure.
                var codeResponse = response?.CodesResponse?.FirstOrDefault();

                if (codeResponse == null)
                {
                    return MarkingCheckResult.Fail("Нет результата проверки.");
                }

                switch (codeResponse.Code)
                {
                    // Emergency mode: the sale is allowed with no raw result or request id. The
                    // flag stays on until a 204 or 0 response, or a cancelled task, timeout or
                    // HTTP failure clears it.
                    case 203:
                        EmergencyState.Enable();
                        return MarkingCheckResult.Success(
                            raw: null,
                            isOffline: false,
                            requestId: null,
                            requestTimestamp: null,
                            isEmergency: true);

                    // End of emergency mode: the sale is allowed and request metadata is copied,
                    // but no per-code checks run.
                    case 204:
                        EmergencyState.Disable();
                        var emergencyEndResult = MarkingCheckResult.Success(
                            raw: null,
                            isOffline: false,
                            requestId: codeResponse.RequestId,
                            requestTimestamp: codeResponse.RequestTimestamp);
                        emergencyEndResult.Inst = codeResponse.Inst;
                        emergencyEndResult.Version = codeResponse.Version;
                        return emergencyEndResult;

                    case 0:
                        var code = codeResponse.Codes?.FirstOrDefault();
                        // An empty codes list fails before the emergency flag is touched.
                        if (code == null)
                        {
                            return MarkingCheckResult.Fail("Нет результата проверки.");
                        }

                        EmergencyState.Disable();
                        return BuildResult(code, salePrice, codeResponse);

                    default:
                        return MarkingCheckResult.Fail(
                            $"Неизвестный код ответа ТС ПИоТ: {codeResponse.Code}");
                }
            }
            catch (TaskCanceledException)
            {
                // A cancelled task, a timeout or an HTTP failure each clear the emergency flag
                // before reporting failure.
                EmergencyState.Disable();
                return MarkingCheckResult.Fail("Не удалось выполнить проверку маркировки. Превышено время ожидания ответа ТС ПИоТ.");
            }
            catch (TimeoutException)
            {
                EmergencyState.Disable();
                return MarkingCheckResult.Fail("Не удалось выполнить проверку маркировки. Превышено время ожидания ответа ТС ПИоТ.");
            }
            catch (HttpRequestException)
            {
                EmergencyState.Disable();
                return MarkingCheckResult.Fail("Не удалось выполнить проверку маркировки. ТС ПИоТ недоступно.");
            }
            catch (TspiotEspException ex)
            {
                // The client throws with 203 for an HTTP 203 status, which is handled the same as
                // a 203 code in the body; other service errors fail with the exception message.
                if (ex.StatusCode == 203)
                {
                    EmergencyState.Enable();
                    return MarkingCheckResult.Success(
                        raw: null,
                        isOffline: false,
                        requestId: null,
                        requestTimestamp: null,
                        isEmergency: true);
                }

                return MarkingCheckResult.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Order matters: the first failing check decides the message, so a code that is both sold
        /// and blocked is reported as sold.
        /// </summary>
        private static MarkingCheckResult BuildResult(
            TspiotCodeResult code,
            decimal salePrice,
            TspiotCodesResponse response)
        {
            // Offline results skip the online flags and price checks; only a blocked code is
            // refused, and both outcomes carry request metadata and Inst/Version for IndustryInfo.
            if (response.IsCheckedOffline)
            {
                if (code.IsBlocked)
                {
                    var blockedResult = MarkingCheckResult.Fail(
                        "Продажа запрещена. Товар заблокирован в ЛМ ЧЗ.",
                        code,
                        true,
                        response.RequestId,
                        response.RequestTimestamp);
                    blockedResult.Inst = response.Inst;
                    blockedResult.Version = response.Version;
                    return blockedResult;
                }

                var offlineResult = MarkingCheckResult.Success(
                    code,
                    true,
                    response.RequestId,
                    response.RequestTimestamp);
                offlineResult.Inst = response.Inst;
                offlineResult.Version = response.Version;
                return offlineResult;
            }

            // Online failures keep the raw code but carry no request id, Inst or Version.
            if (!code.Valid)
            {
                return MarkingCheckResult.Fail("Продажа запрещена. Некорректный код маркировки.", raw: code);
            }

            if (!code.Found)
            {
                return MarkingCheckResult.Fail("Продажа запрещена. Код маркировки не найден в системе маркировки.", raw: code);
            }

            if (!code.Verified)
            {
                return MarkingCheckResult.Fail("Продажа запрещена. Некорректный код маркировки.", raw: code);
            }

            if (!code.Utilised)
            {
                return MarkingCheckResult.Fail("Продажа запрещена. Код маркировки не нанесён.", raw: code);
            }

            if (code.Sold)
            {
                return MarkingCheckResult.Fail("Продажа запрещена. Код маркировки уже выведен из оборота.", raw: code);
            }

            // A code that is not realizable still passes when it is in the gray zone.
            if (!code.Realizable && !code.GrayZone)
            {
                return MarkingCheckResult.Fail("Продажа запрещена. Товар не введён в оборот.", raw: code);
            }

            if (code.IsBlocked)
            {
                return MarkingCheckResult.Fail("Продажа запрещена. Продажа товара запрещена по решению органов государственной власти.", raw: code);
            }

            // Compares calendar dates only, so a product expiring today still passes.
            if (code.ExpireDate.HasValue &&
                code.ExpireDate.Value.Date < DateTime.UtcNow.Date)
            {
                return MarkingCheckResult.Fail("Продажа запрещена. Истёк срок годности товара.", raw: code);
            }

            // Applies to group 16 only: Mrp 12000 gives a floor of 120.00, so a salePrice of
            // 119.99 fails and SuggestedPrice is set to 120.00.
            if (code.GroupIds != null && code.GroupIds.Contains(16))
            {
                if (code.Mrp.HasValue)
                {
                    decimal mustBePrice = code.Mrp.Value / 100m;

                    if (salePrice < mustBePrice)
                    {
                        var lowPriceResult = MarkingCheckResult.Fail("Продажа запрещена. Цена ниже минимально допустимой.", raw: code);
                        lowPriceResult.SuggestedPrice = mustBePrice;
                        return lowPriceResult;
                    }
                }
            }

            // The minimum is checked against Mrp when present, otherwise against salePrice. Smp
            // 5000 with PackageQuantity 10 gives 50.00 * 10 = 500.00, so an Mrp of 45000 (450.00)
            // fails; with no quantity or a quantity of 1, 450.00 is compared with 50.00 and
            // passes.
            if (code.Smp.HasValue)
            {
                decimal smp = code.Smp.Value / 100m;
                decimal mrpOrSalePrice = code.Mrp.HasValue ? code.Mrp.Value / 100m : salePrice;

                if (code.PackageQuantity.HasValue && code.PackageQuantity.Value > 1)
                {
                    decimal mustBePrice = smp * code.PackageQuantity.Value;

                    if (mrpOrSalePrice < mustBePrice)
                    {
                        return MarkingCheckResult.Fail("Продажа запрещена. Цена ниже минимально допустимой.", raw: code);
                    }
                }
                else
                {
                    if (mrpOrSalePrice < smp)
                    {
                        return MarkingCheckResult.Fail("Продажа запрещена. МРЦ ниже минимально допустимой цены.", raw: code);
                    }
                }
            }

            // The suggested price is the Mrp in currency units; it stays null for gray-zone codes
            // or when Mrp is missing.
            decimal? suggestedPrice = null;

            if (!code.GrayZone)
            {
                if (code.Mrp.HasValue)
                {
                    suggestedPrice = code.Mrp.Value / 100m;
                }
            }

            // Online success: isOffline is false, so IndustryInfo stays null even though request
            // metadata is kept.
            var result = MarkingCheckResult.Success(
                code,
                false,
                response.RequestId,
                response.RequestTimestamp);
            result.SuggestedPrice = suggestedPrice;
            result.Inst = response.Inst;
            result.Version = response.Version;
            return result;
        }
    }
}
