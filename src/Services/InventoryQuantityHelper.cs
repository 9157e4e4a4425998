/*
 * Turns scan records and inventory reference data into Russian quantity text, separating goods
 * counted in whole packages from goods whose package splits into a ratio of parts. FormatPlural
 * picks one of three noun forms from the last digits of a count, and both FormatAmountWithRatio
 * and CalculateSummary use it. CalculateSummary groups scans by item and looks each group up in
 * the inventory list to get its ratio and name. It counts whole packages and parts per item into
 * Breakdown, then pools the parts of all items with the same ratio into whole packages for the
 * overall FormattedSummary. All members are static and keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using galnotix.ApiClient.ApiModels;

namespace galnotix.Services
{
    public static class InventoryQuantityHelper
    {
        /// <summary>
        /// Правильное склонение русских существительных
        /// </summary>
        /// <param name="count">Количество</param>
        /// <param name="one">Форма для 1 (упаковка)</param>
        /// <param name="twoToFour">Форма для 2-4 (упаковки)</param>
        /// <param name="fiveAndMore">Форма для 5+ (упаковок)</param>
        public static string FormatPlural(int count, string one, string twoToFour, string fiveAndMore)
        {
            // Only the last two digits decide the form. Math.Abs makes a negative count pick the
            // same form as a positive one, while the sign still shows in the output.
            int mod10 = Math.Abs(count) % 10;
            int mod100 = Math.Abs(count) % 100;

            // 11–19 take the "five and more" form even though their last digit is 1–4. So 12 gives
            // "12 упаковок" and so does 111, while 21 reaches the next check and gives "21
            // упаковка".
            if (mod100 >= 11 && mod100 <= 19)
            {
                return $"{count} {fiveAndMore}";
            }

            if (mod10 == 1)
            {
                return $"{count} {one}";
            }
            
            // For example 23 gives mod10 3 and "23 упаковки"; 0 and 5–9 fall through to the last
            // form.
            if (mod10 >= 2 && mod10 <= 4)
            {
                return $"{count} {twoToFour}";
            }

            return $"{count} {fiveAndMore}";
        }

        /// <summary>
        /// Конвертация количества в формат "X уп. и Y/Z ч." с учетом коэффициента упаковки
        /// </summary>
        /// <returns>Строка в формате "1 уп. и 2/10 ч." или "52/90 ч."</returns>
        public static string FormatAmountWithRatio(double amount, int ratio)
        {
            // Округляем до 5 знаков чтобы избежать проблем с double
            amount = Math.Round(amount, 5);

            // A ratio of 1 or less means the item isn't split into parts. Whole amounts go through
            // FormatPlural, and anything more than 0.001 off a whole number prints with up to
            // three decimals. For example 2.5 gives "2.5 уп.": Math.Round(2.5) is 2 under the
            // default to-even rounding, so the difference is 0.5.
            if (ratio <= 1)
            {
                // Без упаковки - обычное количество
                int wholeItems = (int)Math.Round(amount);
                if (Math.Abs(amount - wholeItems) < 0.001)
                    return FormatPlural(wholeItems, "упаковка", "упаковки", "упаковок");
                return $"{amount:0.###} уп.";
            }

            // Конвертируем упаковки в части
            int totalParts = (int)Math.Round(amount * ratio);
            int packages = totalParts / ratio;
            int parts = totalParts % ratio;

            if (packages == 0)
            {
                // Меньше одной упаковки
                if (parts <= 0) return "0 ч.";
                return $"{parts}/{ratio} ч.";
            }
            else if (parts == 0)
            {
                // Только целые упаковки
                string pkgText = FormatPlural(packages, "упаковка", "упаковки", "упаковок");
                // A whole amount still reports its part count, e.g. 2.0 with ratio 10 gives "2
                // упаковки (20 частей)".
                return $"{pkgText} ({totalParts} частей)";
            }
            else
            {
                // Упаковки + части
                string pkgText = FormatPlural(packages, "упаковка", "упаковки", "упаковок");
                return $"{pkgText} и {parts}/{ratio} ч.";
            }
        }
        
        /// <summary>
        /// Result of CalculateSummary: totals over the whole scan list plus a per-item Breakdown.
        /// TotalPackages includes packages assembled from pooled parts, while TotalParts is the raw
        /// sum of parts before that assembly.
        /// </summary>
        public class QuantitySummary
        {
            public int TotalRecordsCount { get; set; }
            public int TotalPackages { get; set; }
            public int TotalParts { get; set; }
            public bool HasFractionalItems { get; set; }
            public List<string> PartialDetails { get; set; } = new();
            public string FormattedSummary { get; set; } = "";
            public string DetailedDescription { get; set; } = "";
            public List<ItemQuantityDetail> Breakdown { get; set; } = new();
        }

        /// <summary>
        /// One Breakdown row per grouped item. WholePackages counts DataMatrix scans plus whole
        /// packages formed from this item's own parts, and Parts is the remainder below Ratio.
        /// </summary>
        public class ItemQuantityDetail
        {
            public long NaklDataId { get; set; }
            public int RegId { get; set; }
            public string TovName { get; set; }
            public int Ratio { get; set; }
            public int RecordsCount { get; set; } // Кол-во сканов (штук объектов в БД)
            public int WholePackages { get; set; } // Целые упаковки
            public int Parts { get; set; } // Остаток в частях (если есть)
            public string FormattedText { get; set; }
        }

        /// <summary>
        /// Null scans return an empty summary with blank strings, and an empty list returns "0
        /// позиций". inventoryItems may be null; then every item gets ratio 1 and a name from its
        /// barcode or "Товар".
        /// </summary>
        public static QuantitySummary CalculateSummary(IEnumerable<LocalScannedItem> scannedItems, IEnumerable<InventoryDataModel.Item> inventoryItems)
        {
            var result = new QuantitySummary();
            
            if (scannedItems == null) return result;
            
            // Преобразуем в List чтобы избежать множественных переборов IEnumerable
            var itemsList = scannedItems.ToList();
            result.TotalRecordsCount = itemsList.Count;

            if (result.TotalRecordsCount == 0)
            {
                result.FormattedSummary = "0 позиций";
                result.DetailedDescription = "0 позиций";
                return result;
            }

            // 1. Создаем справочники для быстрого поиска (dictionary lookup = O(1))
            // По NaklDataId (самый надежный)
            var inventoryByNaklId = inventoryItems?
                .Where(x => x.naklDataId > 0)
                .GroupBy(x => x.naklDataId)
                .ToDictionary(g => g.Key, g => g.First()) ?? new Dictionary<long, InventoryDataModel.Item>();

            // По RegId (для тех, у кого NaklDataId = 0)
            var inventoryByRegId = inventoryItems?
                .Where(x => x.regId > 0)
                .GroupBy(x => x.regId)
                .ToDictionary(g => g.Key, g => g.First()) ?? new Dictionary<int, InventoryDataModel.Item>();

            // 2. Группируем сканированные товары по ключу (NaklDataId или RegId)
            var groupedItems = itemsList.GroupBy(x => x.naklDataId > 0 ? x.naklDataId.ToString() : $"reg_{x.regId}");

            int plainRecords = 0; // записи штрихкодов обычных товаров
            int totalPackages = 0;
            int totalParts = 0;
            bool hasFractionalItems = false;
            
            // Словарь для накопления дробных остатков по коэффициенту
            var partialsByRatio = new Dictionary<int, int>();

            foreach (var group in groupedItems)
            {
                var firstItem = group.First();
                
                // Находим товар в справочнике - сначала по NaklDataId, потом по RegId
                InventoryDataModel.Item? invItem = null;
                
                // A group keyed by naklDataId still falls back to its regId when the nakl id isn't
                // in the reference list.
                if (firstItem.naklDataId > 0 && inventoryByNaklId.TryGetValue(firstItem.naklDataId, out var foundByNakl))
                {
                    invItem = foundByNakl;
                }
                else if (firstItem.regId > 0 && inventoryByRegId.TryGetValue(firstItem.regId, out var foundByReg))
                {
                    invItem = foundByReg;
                }
                
                // A missing item and a ratio of 1 or less both mean a plain item counted in whole
                // packages.
                int ratio = (invItem?.ratio > 1) ? invItem.ratio : 1;
                string name = invItem?.tovName ?? firstItem.barcode ?? "Товар";
                
                int recordsCount = group.Count();
                int wholePkgsForItem = 0;
                int partsForItem = 0;

                // Example with ratio 10: one datamatrix scan plus barcode scans with addedAmount
                // 0.5 and 0.7 give 1 package and 5 + 7 = 12 parts. So wholePkgsForItem = 1 + 12/10
                // = 2 and partsForItem = 2.
                if (ratio > 1)
                {
                    hasFractionalItems = true;
                    int itemTotalParts = 0;

                    foreach (var scan in group)
                    {
                        if (scan.type == "datamatrix")
                        {
                            // DataMatrix всегда целая упаковка
                            totalPackages++;
                            wholePkgsForItem++;
                        }
                        else
                        {
                            // Barcode — дробное количество
                            // addedAmount — в упаковках
                            int partsToAdd;
                            if (scan.addedAmount > 0)
                            {
                                // Переводим упаковки в части
                                partsToAdd = (int)Math.Round(scan.addedAmount * ratio);
                            }
                            else
                            {
                                // Если addedAmount не записан — одна часть
                                partsToAdd = 1;
                            }
                            // Rounding can yield 0 for a tiny addedAmount (0.04 × 10 = 0.4,
                            // rounded to 0), so each barcode scan counts at least one part. This
                            // also means a group with ratio above 1 never ends with both zero
                            // packages and zero parts.
                            if (partsToAdd <= 0) partsToAdd = 1;
                            itemTotalParts += partsToAdd;
                            
                            if (!partialsByRatio.ContainsKey(ratio))
                                partialsByRatio[ratio] = 0;
                            // Parts are also pooled per ratio across items, so leftovers of
                            // different items with the same ratio can add up to whole packages in
                            // the summary.
                            partialsByRatio[ratio] += partsToAdd;
                            
                            totalParts += partsToAdd;
                        }
                    }

                    // Считаем полные упаковки для этого товара
                    wholePkgsForItem += itemTotalParts / ratio;
                    partsForItem = itemTotalParts % ratio;
                }
                else
                {
                    // Обычный товар — каждая запись считается упаковкой
                    foreach (var scan in group)
                    {
                        if (scan.type == "datamatrix")
                        {
                            totalPackages++;
                        }
                        else
                        {
                            plainRecords++;
                        }
                    }
                    // For plain items every scan, barcode or DataMatrix, is one package in the
                    // breakdown.
                    wholePkgsForItem = recordsCount;
                }

                // Форматируем текст для одного товара
                string itemText;
                if (ratio > 1)
                {
                    // Для товаров с ratio: показываем с дробными упаковками
                    if (wholePkgsForItem > 0 && partsForItem > 0)
                        itemText = $"{wholePkgsForItem} уп. и {partsForItem}/{ratio} ч.";
                    else if (wholePkgsForItem > 0)
                        itemText = $"{wholePkgsForItem} уп.";
                    else
                        itemText = $"{partsForItem}/{ratio} ч.";
                }
                else
                {
                    itemText = FormatPlural(wholePkgsForItem, "упаковка", "упаковки", "упаковок");
                }

                result.Breakdown.Add(new ItemQuantityDetail
                {
                    NaklDataId = firstItem.naklDataId,
                    RegId = firstItem.regId,
                    TovName = name,
                    Ratio = ratio,
                    RecordsCount = recordsCount,
                    WholePackages = wholePkgsForItem,
                    Parts = partsForItem,
                    FormattedText = itemText
                });
            }

            result.HasFractionalItems = hasFractionalItems;
            
            // Записи обычных товаров + все DataMatrix-сканы
            int recordsFromPackages = plainRecords + totalPackages;
            
            // Добавляем целые упаковки из дробных товаров
            var partialDetails = new List<string>();
            // Ordering by ratio makes the partial list come out in the same order regardless of
            // dictionary order.
            foreach (var kvp in partialsByRatio.OrderBy(x => x.Key))
            {
                int ratio = kvp.Key;
                int parts = kvp.Value;
                int packagesFromParts = parts / ratio;
                recordsFromPackages += packagesFromParts;
                
                int remainingParts = parts % ratio;
                if (remainingParts > 0)
                {
                    partialDetails.Add($"{remainingParts}/{ratio} ч.");
                }
            }
            
            result.TotalPackages = recordsFromPackages;
            result.TotalParts = totalParts;
            result.PartialDetails = partialDetails;

            // 3. Формируем итоговую строку
            if (hasFractionalItems)
            {
                // Есть дробные товары
                if (result.TotalPackages > 0 && partialDetails.Count > 0)
                {
                    // 1 уп. + 95/100 ч.
                    string wholePart = FormatPlural(result.TotalPackages, "упаковка", "упаковки", "упаковок");
                    string partsText = string.Join(", ", partialDetails);
                    result.FormattedSummary = $"{wholePart} и {partsText}";
                }
                else if (result.TotalPackages > 0)
                {
                    string wholePart = FormatPlural(result.TotalPackages, "упаковка", "упаковки", "упаковок");
                    // Reached when every pooled part count divides evenly by its ratio; the raw
                    // part total across all ratios is then shown in brackets.
                    result.FormattedSummary = totalParts > 0 ? $"{wholePart} ({totalParts} частей)" : wholePart;
                }
                else if (partialDetails.Count > 0)
                {
                    result.FormattedSummary = string.Join(", ", partialDetails);
                }
                else
                {
                    // Fallback that counts scan records as positions.
                    result.FormattedSummary = FormatPlural(itemsList.Count, "позиция", "позиции", "позиций");
                }
            }
            else
            {
                // Только целые упаковки
                result.FormattedSummary = FormatPlural(recordsFromPackages, "упаковка", "упаковки", "упаковок");
            }
            
            result.DetailedDescription = $"{result.FormattedSummary} (всего записей: {result.TotalRecordsCount})";

            return result;
        }
    }
}
