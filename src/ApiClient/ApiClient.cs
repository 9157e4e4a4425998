/*
 * Wraps a backend HTTP API for the app. Each public method builds a URL or JSON body from its
 * arguments, sends it with a new WebClient carrying the stored token in the WebApiSession header,
 * and deserializes the reply into a typed model with Newtonsoft.Json. The token and base address
 * are the only state shared between calls. An empty reply always yields null. Methods up to
 * GetTitlesByIds turn every failure into null. AddDataToAPN through EditSavePlace catch only
 * deserialization errors, so network exceptions reach the caller. The two inventory methods handle
 * cancellation, timeouts and error bodies on their own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using galnotix.ApiClient.ApiModels;
using galnotix.ApiClient.ApiModels.Reports;
using System.IO;
using galnotix.ApiClient.ApiModels.APN;
using CommunityToolkit.Maui.Views;
using System.Linq;
using System.Threading;

namespace galnotix.ApiClient
{
    /// <summary>
    /// Each call creates its own WebClient and disposes it before returning, so no connection
    /// object outlives a request.
    /// </summary>
    public class BasisApiClient
    {
        HttpClient? _httpClient;
        /// <summary>
        /// Sent as the WebApiSession header on every request. It is assigned only in the
        /// constructor, so switching to another token means creating a new instance.
        /// </summary>
        string _Token;
        /// <summary>
        /// Read from the GALNOTIX_API_BASE_ADDRESS environment variable when the instance is
        /// created, with the built-in address as a fallback. Every endpoint path is appended
        /// directly, so the value must end with a slash.
        /// </summary>
        string _BaseAddress = Environment.GetEnvironmentVariable("GALNOTIX_API_BASE_ADDRESS") ?? "https://api.pharmacy-backend.example/";
        /// <summary>
        /// Sent to GoodsByBarcode as the lowercased member name: EAN13 becomes "ean13" and
        /// DataMatrix becomes "datamatrix".
        /// </summary>
        public enum BarcodeTypes
        {
            EAN13,
            DataMatrix
        }

        /// <summary>
        /// Only the token is stored here. The base address comes from the field initializer, which
        /// runs before this body.
        /// </summary>
        public BasisApiClient(bool useToken = true, string token = "")
        {
            _Token = token;
        }


        /// <summary>
        /// Sends the customer id and password as query parameters of a GET. The password is
        /// URL-escaped, and a null password is sent as empty. A null result covers both an
        /// unreachable server and an unreadable reply.
        /// </summary>
        public async Task<LoginResponse?> Login(int customerId = 0, string password = "")
        {
            try
            {
                // The client lives only for this call and is disposed by the using block even when
                // the request throws.
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";

                    responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Login?customerId={customerId}&password={Uri.EscapeDataString(password ?? "")}");

                    // An empty body is mapped to null directly instead of being handed to the
                    // deserializer.
                    if (!string.IsNullOrEmpty(responseString))
                    {
                        // Malformed JSON is logged to the console and mapped to null, the same
                        // result as a network failure.
                        try
                        {
                            return JsonConvert.DeserializeObject<LoginResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                // WebClient raises HTTP error statuses and connection failures as WebException.
                // They all end here and return null without being logged.
                return null;
            }
        }


        /// <summary>
        /// Looks up goods in one branch by a scanned code. The barcode is URL-escaped, so spaces or
        /// '+' in a DataMatrix payload survive the query string. A null barcode throws inside the
        /// try and ends as null.
        /// </summary>
        public async Task<GoodsByBarcodeResponse?> GoodsByBarcode(int branchId = 0, string barcode = "", BarcodeTypes type = BarcodeTypes.EAN13)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";
                    string url = $"{_BaseAddress}Mobile/GoodsByBarcode?branchId={branchId}&barcode={Uri.EscapeDataString(barcode)}&type={type.ToString().ToLower()}";
                    responseString = await wc.DownloadStringTaskAsync(url);

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<GoodsByBarcodeResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike Login, network failures here are logged before control falls through to
                // the final return null.
                Console.WriteLine(e.Message);
            }

            return null;
        }


        /// <summary>
        /// Fetches the branch list with a GET that has no query parameters. Any exception is caught
        /// by the bare catch below and becomes null without logging.
        /// </summary>
        public async Task<BranchesReportResponse?> ReportBranches()
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";


                    responseString = await wc.DownloadStringTaskAsync(_BaseAddress + "Mobile/Branches");

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<BranchesReportResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Requests revenue for the given branches, sent as one comma-joined branchIds value.
        /// </summary>
        public async Task<GetRevenueResponse?> ReportGetRevenue(int[] branchId)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";

                    string branches = "";
                    // Builds the id list. For [3, 5, 7] the loop appends "3," then "5," then "7",
                    // giving "3,5,7". A single id [4] or an empty array takes the else branch,
                    // giving "4" or "0", because FirstOrDefault returns 0 for an empty array. A
                    // null array throws from Count inside the try, so the method returns null.
                    if (branchId.Count() > 1)
                    {
                        foreach (int number in branchId)
                        {
                            if (number != branchId.Last())
                            {
                                branches += number.ToString() + ",";
                            }
                            else
                            {
                                branches += number.ToString();
                            }
                        }
                    }
                    else
                    {
                        branches += $"{branchId.FirstOrDefault()}";
                    }

                    // The ids are appended without escaping; they contain only digits, commas and
                    // possibly minus signs.
                    responseString = await wc.DownloadStringTaskAsync(_BaseAddress + "Mobile/GetRevenue?branchIds=" + branches);

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<GetRevenueResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }

        }
        /// <summary>
        /// Calls the GetRealizedMarkup endpoint with the same comma-joined branchIds value as
        /// ReportGetRevenue. Callers use this method name, so search for both spellings when
        /// tracing it.
        /// </summary>
        public async Task<GetRealizedMarkupResponse?> ReportGetRealizedMarup(int[] branchId)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";
                    string branches = "";
                    if (branchId.Count() > 1)
                    {
                        foreach (int number in branchId)
                        {
                            if (number != branchId.Last())
                            {
                                branches += number.ToString() + ",";
                            }
                            else
                            {
                                branches += number.ToString();
                            }
                        }
                    }
                    else
                    {
                        branches += $"{branchId.FirstOrDefault()}";
                    }
                    responseString = await wc.DownloadStringTaskAsync(_BaseAddress + "Mobile/GetRealizedMarkup?branchIds=" + branches);

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<GetRealizedMarkupResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }
        }



        public async Task<GetInventoryResponse?> ReportGetInventory(int[] branchId, int monthBeforeExpiration = 1)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";

                    string branches = "";
                    // Same joining as in ReportGetRevenue: [1, 2] gives "1,2" and [] gives "0".
                    if (branchId.Count() > 1)
                    {
                        foreach (int number in branchId)
                        {
                            if (number != branchId.Last())
                            {
                                branches += number.ToString() + ",";
                            }
                            else
                            {
                                branches += number.ToString();
                            }
                        }
                    }
                    else
                    {
                        branches += $"{branchId.FirstOrDefault()}";
                    }
                    // For example, branches "1,2" with the default month produce
                    // GetInventory?branchIds=1,2&monthBeforeExpiration=1. The month value is
                    // passed as given, so zero or negative numbers reach the server unchanged.
                    responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/GetInventory?branchIds={branches}&monthBeforeExpiration={monthBeforeExpiration}");

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<GetInventoryResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }
        }





        /// <summary>
        /// Sends daysForMTO, default 7, with the branch list. The outer catch takes every
        /// exception, so any failure gives null.
        /// </summary>
        public async Task<GetPersonalOrdersResponse?> ReportGetPersonalOrders(int[] branchId, int daysForMTO = 7)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";

                    string branches = "";
                    if (branchId.Count() > 1)
                    {
                        foreach (int number in branchId)
                        {
                            if (number != branchId.Last())
                            {
                                branches += number.ToString() + ",";
                            }
                            else
                            {
                                branches += number.ToString();
                            }
                        }
                    }
                    else
                    {
                        branches += $"{branchId.FirstOrDefault()}";
                    }
                    // For [4] with the default, the query becomes branchIds=4&daysForMTO=7.
                    responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/GetPersonalOrders?branchIds={branches}&daysForMTO={daysForMTO}");

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<GetPersonalOrdersResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }




        /// <summary>
        /// The request carries only branchIds, with no date or period argument.
        /// </summary>
        public async Task<GetReceiptsResponse?> ReportGetReceipts(int[] branchId)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";

                    string branches = "";
                    if (branchId.Count() > 1)
                    {
                        foreach (int number in branchId)
                        {
                            if (number != branchId.Last())
                            {
                                branches += number.ToString() + ",";
                            }
                            else
                            {
                                branches += number.ToString();
                            }
                        }
                    }
                    else
                    {
                        branches += $"{branchId.FirstOrDefault()}";
                    }
                    responseString = await wc.DownloadStringTaskAsync(_BaseAddress + "Mobile/GetReceipts?branchIds=" + branches);

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<GetReceiptsResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Apart from the endpoint and result type, it follows ReportGetReceipts step by step.
        /// </summary>
        public async Task<GetMarkingResponse?> ReportGetMarking(int[] branchId)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";
                    string branches = "";
                    if (branchId.Count() > 1)
                    {
                        foreach (int number in branchId)
                        {
                            if (number != branchId.Last())
                            {
                                branches += number.ToString() + ",";
                            }
                            else
                            {
                                branches += number.ToString();
                            }
                        }
                    }
                    else
                    {
                        branches += $"{branchId.FirstOrDefault()}";
                    }
                    responseString = await wc.DownloadStringTaskAsync(_BaseAddress + "Mobile/GetMarking?branchIds=" + branches);

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<GetMarkingResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }




        /// <summary>
        /// No date is sent, so the device clock plays no part in which day is reported.
        /// </summary>
        public async Task<GetTodaySalesResponse?> ReportGetTodaySales(int[] branchId)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";

                    string branches = "";
                    if (branchId.Count() > 1)
                    {
                        foreach (int number in branchId)
                        {
                            if (number != branchId.Last())
                            {
                                branches += number.ToString() + ",";
                            }
                            else
                            {
                                branches += number.ToString();
                            }
                        }
                    }
                    else
                    {
                        branches += $"{branchId.FirstOrDefault()}";
                    }
                    responseString = await wc.DownloadStringTaskAsync(_BaseAddress + "Mobile/GetTodaySales?branchIds=" + branches);

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<GetTodaySalesResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }

        }



        /// <summary>
        /// The only report with a date range. Both dates are formatted as year-month-day, so their
        /// time-of-day parts are dropped. They are sent as given, with no check that the start
        /// precedes the end.
        /// </summary>
        public async Task<GetCashierStatisticsResponse?> ReportGetCashiesStatisctics(int[] branchId, DateTime dateStart, DateTime dateEnd)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";

                    string branches = "";
                    if (branchId.Count() > 1)
                    {
                        foreach (int number in branchId)
                        {
                            if (number != branchId.Last())
                            {
                                branches += number.ToString() + ",";
                            }
                            else
                            {
                                branches += number.ToString();
                            }
                        }
                    }
                    else
                    {
                        branches += $"{branchId.FirstOrDefault()}";
                    }

                    // The custom format gives a four-digit year and two-digit month and day,
                    // joined by hyphens.
                    string csharpDate1 = dateStart.ToString("yyyy-MM-dd");
                    string csharpDate2 = dateEnd.ToString("yyyy-MM-dd");

                    // The two date parameters come first, then branchIds, e.g.
                    // ...&dateEnd=<date>&branchIds=1,2.
                    responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/GetCashierStatistics?dateStart={csharpDate1.Trim('"')}&dateEnd={csharpDate2.Trim('"')}&branchIds={branches}");

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<GetCashierStatisticsResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }



        /// <summary>
        /// Sends two thresholds with the branch list: daysNoMove (default 90) and
        /// daysForBalanceRemains (default 30). Both are passed through as given.
        /// </summary>
        public async Task<GetChangesInInventory?> ReportGetChangesInInventory(int[] branchId, int daysNoMove = 90, int daysForBalanceRemains = 30)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";

                    string branches = "";
                    if (branchId.Count() > 1)
                    {
                        foreach (int number in branchId)
                        {
                            if (number != branchId.Last())
                            {
                                branches += number.ToString() + ",";
                            }
                            else
                            {
                                branches += number.ToString();
                            }
                        }
                    }
                    else
                    {
                        branches += $"{branchId.FirstOrDefault()}";
                    }
                    // With [2, 9] and the defaults, the query is
                    // branchIds=2,9&daysNoMove=90&daysForBalanceRemains=30.
                    responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/GetChangesInInventory?branchIds={branches}&daysNoMove={daysNoMove}&daysForBalanceRemains={daysForBalanceRemains}");

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<GetChangesInInventory?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }
        }




        /// <summary>
        /// Takes a single title id rather than a branch array and sends it as the naklTitleID query
        /// parameter.
        /// </summary>
        public async Task<APNNaklDataResponse?> GetNaklData(int naklTitleId)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";

                    responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/GetNaklData?naklTitleID={naklTitleId}");

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<APNNaklDataResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a JSON body instead of a query string. Each string id is parsed to an int, so
        /// ["12", "x"] becomes two items with naklTitleID 12 and 0. The reply is read as
        /// GetAPNTitlesResponse.
        /// </summary>
        public async Task<GetAPNTitlesResponse?> GetTitlesByIds(string[] naklTitleIds)
        {
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";


                    GetTitlesByIdsResponse model = new GetTitlesByIdsResponse();
                    List<GetTitlesByIdsResponse.Item> items = new List<GetTitlesByIdsResponse.Item>();
                    foreach (string naklTitleId in naklTitleIds)
                    {
                        // TryParse leaves id at 0 on failure, and it also fails for null strings.
                        // Unparseable ids are therefore sent as 0 rather than skipped, and the
                        // item count always matches the input.
                        items.Add(new GetTitlesByIdsResponse.Item() { naklTitleID = int.TryParse(naklTitleId, out int id) ? id : 0 });
                    }
                    model = new GetTitlesByIdsResponse() { items = items.ToArray() };
                    // UploadStringTaskAsync without a method argument issues a POST with the
                    // serialized model as the body.
                    responseString = await wc.UploadStringTaskAsync(_BaseAddress + "Mobile/GetTitlesByIds", JsonConvert.SerializeObject(model));

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<GetAPNTitlesResponse?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// Posts the serialized model. There is no catch around the request, so network errors and
        /// HTTP error statuses propagate to the caller, while an unreadable JSON reply is logged
        /// and becomes null.
        /// </summary>
        public async Task<CommonResponse?> AddDataToAPN(SaveDataToAPNRequestModel model)
        {
            // Created before the try so the finally block can dispose it on every path.
            var wc = new System.Net.WebClient();
            try
            {
                wc.Headers.Add("WebApiSession", _Token);
                string responseString = "";
                responseString = await wc.UploadStringTaskAsync(_BaseAddress + "Mobile/AddDataToAPN", JsonConvert.SerializeObject(model));

                if (!string.IsNullOrEmpty(responseString))
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<CommonResponse?>(responseString);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                // Runs whether the call returned a value or threw.
                wc?.Dispose();
            }
        }




        // places
        public async Task<SavePlacesReponse?> SavePlaces(int branchId = 0)
        {
            // SavePlaces fetches the storage places of one branch. An omitted branchId is sent as
            // 0.
            var wc = new System.Net.WebClient();
            try
            {
                wc.Headers.Add("WebApiSession", _Token);
                string responseString = "";
                responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/SavePlaces?branchId={branchId}");

                if (!string.IsNullOrEmpty(responseString))
                {
                    try
                    {
                        // Uses the non-generic overload and casts the result. A JSON null body
                        // deserializes to null and is returned as null by the check below.
                        var jsonObj = JsonConvert.DeserializeObject(responseString, typeof(SavePlacesReponse));
                        if (jsonObj != null)
                        {
                            return (SavePlacesReponse?)jsonObj;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                wc?.Dispose();
            }
        }

        /// <summary>
        /// Creates a storage place. The name is escaped, and a null name is sent as empty.
        /// parentSavePlaceId is appended only when given: parent 5 adds &amp;parentSavePlaceId=5,
        /// while null leaves the parameter out entirely.
        /// </summary>
        public async Task<CommonResponse?> AddSavePlace(int branchId, string savePlaceName, int savePlaceType, int? parentSavePlaceId = null)
        {
            var wc = new System.Net.WebClient();
            try
            {
                wc.Headers.Add("WebApiSession", _Token);
                string responseString = "";
                if (parentSavePlaceId is not null)
                {
                    responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/AddSavePlace?branchId={branchId}&savePlaceName={Uri.EscapeDataString(savePlaceName ?? "")}&savePlaceType={savePlaceType}&parentSavePlaceId={parentSavePlaceId}");
                }
                else
                {
                    responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/AddSavePlace?branchId={branchId}&savePlaceName={Uri.EscapeDataString(savePlaceName ?? "")}&savePlaceType={savePlaceType}");
                }

                if (!string.IsNullOrEmpty(responseString))
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<CommonResponse?>(responseString);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                wc?.Dispose();
            }
        }

        /// <summary>
        /// Deletes by id with a GET. The outcome is the status the server puts in CommonResponse.
        /// Transport errors propagate because nothing catches them here.
        /// </summary>
        public async Task<CommonResponse?> DeleteSavePlace(int savePlaceId)
        {
            var wc = new System.Net.WebClient();
            try
            {
                wc.Headers.Add("WebApiSession", _Token);
                string responseString = "";
                responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/DeleteSavePlace?savePlaceId={savePlaceId}");

                if (!string.IsNullOrEmpty(responseString))
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<CommonResponse?>(responseString);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                wc?.Dispose();
            }
        }

        /// <summary>
        /// Lists the goods in one storage place. An omitted savePlaceId is sent as 0.
        /// </summary>
        public async Task<GoodsInSavePlaceResponse?> GoodsInSavePlace(int savePlaceId = 0)
        {
            var wc = new System.Net.WebClient();
            try
            {
                wc.Headers.Add("WebApiSession", _Token);
                string responseString = "";
                responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/GoodsInSavePlace?savePlaceId={savePlaceId}");

                if (!string.IsNullOrEmpty(responseString))
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<GoodsInSavePlaceResponse?>(responseString);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                wc?.Dispose();
            }
        }


        /// <summary>
        /// Links a product to a storage place. regId is the product key; GoodsByBarcode items carry
        /// a field of the same name.
        /// </summary>
        public async Task<CommonResponse?> AddProductToSavePlace(int savePlaceId = 0, int regId = 0)
        {
            var wc = new System.Net.WebClient();
            try
            {
                wc.Headers.Add("WebApiSession", _Token);
                string responseString = "";
                responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/AddProductToSavePlace?savePlaceId={savePlaceId}&regId={regId}");

                if (!string.IsNullOrEmpty(responseString))
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<CommonResponse?>(responseString);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                wc?.Dispose();
            }
        }


        /// <summary>
        /// Sends the same two query parameters as AddProductToSavePlace, and both default to 0 when
        /// omitted.
        /// </summary>
        public async Task<CommonResponse?> DeleteProductFromSavePlace(int savePlaceId = 0, int regId = 0)
        {
            var wc = new System.Net.WebClient();
            try
            {
                wc.Headers.Add("WebApiSession", _Token);
                string responseString = "";
                responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/DeleteProductFromSavePlace?savePlaceId={savePlaceId}&regId={regId}");

                if (!string.IsNullOrEmpty(responseString))
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<CommonResponse?>(responseString);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                wc?.Dispose();
            }

        }


        /// <summary>
        /// Renames and retypes a place in one call. Both values are always sent, so omitting them
        /// sends an empty name and type 0.
        /// </summary>
        public async Task<CommonResponse?> EditSavePlace(int savePlaceId = 0, string savePlaceName = "", int savePlaceType = 0)
        {
            var wc = new System.Net.WebClient();
            try
            {
                wc.Headers.Add("WebApiSession", _Token);
                string responseString = "";
                responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/EditSavePlace?savePlaceId={savePlaceId}&savePlaceName={Uri.EscapeDataString(savePlaceName ?? "")}&savePlaceType={savePlaceType}");

                if (!string.IsNullOrEmpty(responseString))
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<CommonResponse?>(responseString);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return null;
                    }
                }
                else
                {
                    return null;
                }
                }finally
            {
                wc?.Dispose();
            }
        }


        /// <summary>
        /// Downloads one inventory's data with a long timeout and cancellation controlled by the
        /// caller. Every outcome other than a parsed reply (cancellation, timeout, other network
        /// error, bad JSON) is logged and returned as null.
        /// </summary>
        public async Task<InventoryDataModel?> GetDataFromInventory(int inventoryTitleId = 0, CancellationToken token = default)
        {
            // A Timeout of 600000 matches the ten minutes named in the timeout log message below.
            CustomWebClient? wc = new() { Timeout = 600000 };
            try
            {
                // Cancelling the token calls CancelAsync, which makes the pending download fail
                // with a WebException whose status is RequestCanceled. The registration is
                // disposed when the using block ends, before the finally disposes the client, so a
                // late cancellation does not reach a disposed client.
                using (token.Register(() => wc.CancelAsync()))
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    string responseString = "";

                    try
                    {
                        // The await is wrapped on its own so network failures are sorted by
                        // WebException status before any parsing happens.
                        responseString = await wc.DownloadStringTaskAsync($"{_BaseAddress}Mobile/GetDataFromInventory?inventoryTitleId={inventoryTitleId}");
                    }
                    catch (System.Net.WebException e) when (e.Status == System.Net.WebExceptionStatus.RequestCanceled)
                    {
                        // The filters are tried in order: cancellation, then timeout, then any
                        // other failure. All three return null, so only the console log tells them
                        // apart.
                        Console.WriteLine("Запрос отменен пользователем.");
                        return null;
                    }
                    catch (System.Net.WebException e) when (e.Status == System.Net.WebExceptionStatus.Timeout)
                    {
                        Console.WriteLine("Таймаут запроса: сервер не ответил за 10 минут.");
                        return null;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Ошибка сети: " + e.Message);
                        return null;
                    }

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        try
                        {
                            // Malformed JSON is caught here rather than by the network handlers
                            // above.
                            return JsonConvert.DeserializeObject<InventoryDataModel?>(responseString);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Ошибка десериализации: " + e.Message);
                            return null;
                        }
                    }
                    // Reached only when the body is empty.
                    return null;
                }
            }
            finally
            {
                wc?.Dispose();
            }

        }


        /// <summary>
        /// Posts inventory items as JSON with a Timeout of 120000, a fifth of the read method's.
        /// Unlike the other methods it can throw. An HTTP error whose body parses to a
        /// CommonResponse is returned as that response; otherwise an Exception carrying the body
        /// text or the original message is thrown. Errors without a response, such as a
        /// cancellation, propagate unchanged.
        /// </summary>
        public async Task<CommonResponse?> AddDataToInventory(int inventoryTitleId = 0, AddDataToInventoryRequestModel data = null, CancellationToken cancellationToken = default)
        {
            // Serialized before the client exists. A null data argument becomes the JSON literal
            // null.
            var json = JsonConvert.SerializeObject(data);
            CustomWebClient? wc = new CustomWebClient() { Timeout = 120000 };

            try
            {
                using (cancellationToken.Register(() => wc.CancelAsync()))
                {
                    wc.Headers.Add("WebApiSession", _Token);
                    // Declares the body as JSON; the other POSTs in this class do not set this
                    // header.
                    wc.Headers.Add("Content-Type", "application/json");

                    try
                    {
                        // The inventory id travels in the query string, and the items go in the
                        // JSON body.
                        string responseString = await wc.UploadStringTaskAsync($"{_BaseAddress}Mobile/AddDataToInventory?inventoryTitleId={inventoryTitleId}", json);

                        if (!string.IsNullOrEmpty(responseString))
                        {
                            try
                            {
                                return JsonConvert.DeserializeObject<CommonResponse?>(responseString);
                            }
                            catch
                            {
                                // An unparseable success body is reported as status "0" instead of
                                // null, so callers can tell an odd answer from an empty reply,
                                // which returns null.
                                return new CommonResponse() { status = "0" };
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch (System.Net.WebException ex) when (ex.Response != null)
                    {
                        // Only WebExceptions that carry a response, such as HTTP error statuses,
                        // reach here. The error body is read so the server's own status can be
                        // returned.
                        using (var stream = new StreamReader(ex.Response.GetResponseStream()))
                        {
                            string errorResponse = stream.ReadToEnd();

                            if (!string.IsNullOrEmpty(errorResponse))
                            {
                                try
                                {
                                    // A parsed error body is returned as a normal result, so
                                    // callers must check its status rather than expect an
                                    // exception.
                                    CommonResponse? errorResult = JsonConvert.DeserializeObject<CommonResponse?>(errorResponse);
                                    if (errorResult != null)
                                    {
                                        return errorResult;
                                    }
                                }
                                catch { }
                            }

                            // Reached when the body is empty, is not JSON, or deserializes to
                            // null. An empty or whitespace body falls back to the WebException
                            // message.
                            throw new Exception(!string.IsNullOrWhiteSpace(errorResponse) ? errorResponse : ex.Message);
                        }
                    }
                }
            }
            finally
            {
                // Runs after the cancellation registration is disposed, whether the call
                // succeeded, returned early or threw.
                wc?.Dispose();
            }
        }




    }
}
