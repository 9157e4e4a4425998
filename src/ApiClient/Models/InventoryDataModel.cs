/*
 * Holds an inventory result for one branch: a status, a branchId and an array of line items that
 * raise PropertyChanged for data binding. Each item keeps scanned and total amounts rounded to
 * five decimals and derives display text from them, from ratio, and from seria, srokG and GTIN.
 * Setting either amount also notifies AmountDisplay; the GTIN, seria and srokG display strings
 * raise no notifications of their own. TriggerHighlight flashes ItemBackgroundColor green for two
 * seconds, using _highlightId so overlapping calls don't clear each other's flash early.
 */
using Microsoft.Maui.Graphics;
using System;
using System.Threading.Tasks;

namespace galnotix.ApiClient.ApiModels
{
    public class InventoryDataModel
    {
        public string status { get; set; }
        public int branchId { get; set; }
        public Item[] items { get; set; }

        public class Item : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

            private double _scannedAmount;
            private double _totalAmount;
            /// <summary>
            /// Incremented by each TriggerHighlight call; only the call holding the latest value
            /// may clear the color.
            /// </summary>
            private int _highlightId;

            public int regId { get; set; } = 0;
            public string tovName { get; set; } = "";
            public string fabr { get; set; } = "";

            public bool HasFabr => !string.IsNullOrWhiteSpace(fabr);
            /// <summary>
            /// A GTIN of "0" counts as absent, just like an empty or whitespace one.
            /// </summary>
            public bool HasGtin => !string.IsNullOrWhiteSpace(GTIN) && GTIN != "0";
            public string GtinDisplay => HasGtin ? $"GTIN: {GTIN}" : "";
            public string SeriaDisplay => !string.IsNullOrWhiteSpace(seria) ? $"Серия: {seria}" : "Серия: —";
            /// <summary>
            /// Empty srokG, or one starting with "1900" or "01.01.1900", shows the fallback text;
            /// the "1900-01-01" test is already covered by the shorter "1900" prefix.
            /// </summary>
            public string SrokGDisplay => (string.IsNullOrWhiteSpace(srokG) || srokG.StartsWith("1900-01-01") || srokG.StartsWith("01.01.1900") || srokG.StartsWith("1900")) ? "Срок: Не указан" : $"Срок: {srokG}";
            /// <summary>
            /// Tests the raw fields, so a srokG that SrokGDisplay shows as unspecified still makes
            /// this true.
            /// </summary>
            public bool HasSeriaOrSrok => !string.IsNullOrWhiteSpace(seria) || !string.IsNullOrWhiteSpace(srokG);

            public float priceRozn { get; set; } = 0;
            public long naklDataId { get; set; } = 0;
            public string srokG { get; set; } = "";
            public string seria { get; set; } = "";
            public double scannedAmount
            {
                get => _scannedAmount;
                set
                {
                     // Rounding before comparing turns float noise such as 0.30000000000000004
                     // into 0.3, so an equal value raises no events; a real change also notifies
                     // AmountDisplay, which is derived from it.
                     double rounded = Math.Round(value, 5);
                     if (_scannedAmount == rounded) return;
                     _scannedAmount = rounded;
                     OnPropertyChanged(nameof(scannedAmount));
                     OnPropertyChanged(nameof(AmountDisplay));
                }
            }
            public double totalAmount
            {
                get => _totalAmount;
                set
                {
                    double rounded = Math.Round(value, 5);
                    // A change notifies TotalAmountDisplay and AmountDisplay too, since both are
                    // computed from this value.
                    if (_totalAmount != rounded)
                    {
                        _totalAmount = rounded;
                        OnPropertyChanged(nameof(totalAmount));
                        OnPropertyChanged(nameof(TotalAmountDisplay));
                        OnPropertyChanged(nameof(AmountDisplay));
                    }
                }
            }
            public string barcode { get; set; } = "";
            public string GTIN { get; set; } = "";
            /// <summary>
            /// Parts per whole unit for AmountDisplay; 0 or 1 selects the plain "scanned of total"
            /// text.
            /// </summary>
            public int ratio { get; set; } = 0;

            // UI Adapted Properties
            public string TotalAmountDisplay => ""; // Handled in AmountDisplay now
            public string AmountDisplay
            {
                get
                {
                    // Example with ratio 10, scannedAmount 1.3, totalAmount 2.5: 13 parts give 1
                    // whole and 3 left, 25 parts give 2 wholes and 5 left, so the text reads 1 уп.
                    // 3/10 ч. out of 2 уп. 5/10 ч.
                    if (ratio > 1)
                    {
                        // Amounts are fractions of a whole; Math.Round defaults to rounding halves
                        // to even, so 0.25 with ratio 10 becomes 2 parts, not 3.
                        int totalPacks = (int)Math.Round(scannedAmount * ratio);
                        int fullBoxes = totalPacks / ratio;
                        int remainingPacks = totalPacks % ratio;

                        int targetPacks = (int)Math.Round(totalAmount * ratio);
                        int tBoxes = targetPacks / ratio;
                        int tRemaining = targetPacks % ratio;

                        string targetStr = tBoxes == 0
                            ? (tRemaining > 0 ? $"{tRemaining}/{ratio} ч." : $"0/{ratio} ч.")
                            : (tRemaining == 0 ? $"{tBoxes} уп." : $"{tBoxes} уп. {tRemaining}/{ratio} ч.");

                        string scannedStr = fullBoxes == 0
                            ? (remainingPacks > 0 ? $"{remainingPacks}/{ratio} ч." : $"0")
                            : (remainingPacks == 0 ? $"{fullBoxes} уп." : $"{fullBoxes} уп. {remainingPacks}/{ratio} ч.");

                        // When the target is below one whole and no whole is scanned, the target's
                        // part count becomes the denominator: ratio 10, total 0.4, scanned 0.2
                        // gives 2/4 ч.
                        if (tBoxes == 0 && tRemaining > 0 && fullBoxes == 0)
                        {
                            return $"Отсканировано: {remainingPacks}/{tRemaining} ч.";
                        }

                        return $"Отсканировано: {scannedStr} (из {targetStr})";
                    }

                    // Fallback to standard approach if no ratio
                    return $"Отсканировано: {scannedAmount} из {totalAmount}";
                }
            }

            /// <summary>
            /// Starts transparent; TriggerHighlight uses transparent as the "not highlighted"
            /// state.
            /// </summary>
            private Microsoft.Maui.Graphics.Color _itemBackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
            public Microsoft.Maui.Graphics.Color ItemBackgroundColor
            {
                get => _itemBackgroundColor;
                set
                {
                    if (_itemBackgroundColor != value)
                    {
                        _itemBackgroundColor = value;
                        OnPropertyChanged(nameof(ItemBackgroundColor));
                    }
                }
            }

            /// <summary>
            /// async void, so callers cannot await it; each call sets translucent green and clears
            /// it after 2000 ms unless a newer call has started.
            /// </summary>
            public async void TriggerHighlight()
            {
                int currentId = System.Threading.Interlocked.Increment(ref _highlightId);
                
                // If a flash is still showing, going transparent first makes the property change
                // twice, so a repeat call shows as a new flash.
                if (ItemBackgroundColor != Microsoft.Maui.Graphics.Colors.Transparent)
                {
                    ItemBackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
                    await Task.Delay(50); // Quick reset if tapped rapidly
                }
                
                ItemBackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#334CAF50");
                
                await Task.Delay(2000);
                
                // Example: calls at 0 s (id 1) and 1 s (id 2); the first wakes at 2 s, sees 2 and
                // leaves the color, and the second clears it at 3 s.
                if (currentId == _highlightId)
                {
                    ItemBackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
                }
            }

            protected virtual void OnPropertyChanged(string propertyName)
            {
                // With no subscribers the null-conditional skips the call, so setters work before
                // any binding exists.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
