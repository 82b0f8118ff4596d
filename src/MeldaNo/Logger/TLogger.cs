/*
 * Timestamps and routes log messages. Noisy diagnostics are dropped first, then each entry goes to
 * .NET trace listeners, an optional external handler, the LogEmitted event and a list box adapter
 * capped at MaxItems. The adapter is set through mInitialize and shared by mLog and mSaveLog, and
 * mLog skips the list box step until it is set. Defining TRACE here keeps the Trace calls compiled
 * in, since they are conditional on that symbol.
 */
#define TRACE

using System;
using System.Diagnostics;
using MeldaNo.UI;

namespace MeldaNo.Logger
{
    public static class TLogger
    {
        /// <summary>
        /// Receives the bare message without its timestamp. Only one handler is held, so each call
        /// replaces the previous one and null clears it.
        /// </summary>
        private static Action<string> _externalLogHandler;

        public static void mSetExternalLogHandler(Action<string> handler)
        {
            _externalLogHandler = handler;
        }

        public static event Action<string> LogEmitted;

        private static IListBoxAdapter _listBox;
        /// <summary>
        /// Upper bound on list box rows; mAddToListBox drops the oldest row once an add pushes the
        /// count above it.
        /// </summary>
        private const int MaxItems = 1000;

        public static void mInitialize(IListBoxAdapter listBox)
        {
            _listBox = listBox;
        }

        // ============================================================
        // تصدير سجلات الـ ListBox إلى ملف نصي
        // ============================================================
        public static void mSaveLog(string filePath)
        {
            // Looks up a public method named Save on the adapter's runtime type by reflection, so
            // any adapter exposing one that takes the file path works; mInitialize must have run
            // first.
            var saveMethod = _listBox.GetType().GetMethod("Save")
                             ?? throw new InvalidOperationException("No Save method.");

            saveMethod.Invoke(_listBox, new object[] { filePath });
        }



        // ============================================================
        // Strong Log Suppression
        // - يمنع أي [CANDLES] مهما كان الـ message
        // - يمنع ما هو ضجيج حقيقي (cache misses إلخ)
        // ============================================================
        private static bool mShouldSuppressProductionLog(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return false;

            // 1) منع أي شيء يحتوي [CANDLES] بشكل مطلق
            //    (لأن عندك رسائل مختلفة تبدأ بـ [CANDLES])
            if (message.Contains("[CANDLES]"))
                return true;

            // ⭐⭐⭐ [CandleCache] MISS — ضجيج كبير
            if (message.Contains("[CandleCache] MISS"))
                return true;

            if (message.Contains("[CandleCache] REFRESH EDGE"))
                return true;


            // ⭐⭐⭐ BINANCE CACHE MISSES (ضجيج كبير)
            if (message.Contains("[IncomeCache] MISS"))
                return true;

            if (message.Contains("[IncomeCache] STORED"))
                return true;

            if (message.Contains("[UserTradesCache] MISS"))
                return true;

            if (message.Contains("[UserTradesCache] STORED"))
                return true;

            if (message.Contains("[PnL] CALLED BY="))
                return true;

            if (message.Contains("[AllIncome] CALLED BY="))
                return true;


            // Income REALIZED_PNL Loading
            if (message.Contains("[IncomeHistory] Loading REALIZED_PNL directly"))
                return true;

            if (message.Contains("[IncomeHistory] REALIZED_PNL completed"))
                return true;

            // Healthy monitor loop
            if (message.Contains("[FuturesMonitor]") && message.Contains("Changed=False"))
                return true;

            // Dashboard period loading
            if (message.Contains("[Dashboard] Period="))
                return true;

            // Portfolio repeated Balance History generation
            if (message.Contains("[Portfolio] Balance history generated."))
                return true;

            return false;
        }




        public static void mLog(string message)
        {
            // Prevent noisy low-level diagnostics from entering any logger path.
            if (IsNoise(message))
                return;

            // Uses local time, and only the trace listeners and the list box see this timestamp.
            var timestampedMessage =
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} | {message}";

            // Always write entries to .NET trace listeners.
            Trace.WriteLine(timestampedMessage);
            Trace.Flush();

            // External handler support.
            try { _externalLogHandler?.Invoke(message); } catch { }
            // Subscriber exceptions are swallowed so a failing handler cannot stop the list box
            // update below.
            try { LogEmitted?.Invoke(message); } catch { }

            // Reading the field once into a local keeps the checks and the later use on the same
            // adapter even if mInitialize runs meanwhile.
            var lb = _listBox;
            if (lb == null || lb.IsDisposed) return;

            // Calls from worker threads are marshalled to the control's thread before the list box
            // is touched.
            if (lb.InvokeRequired)
            {
                lb.Invoke(() =>
                {
                    mAddToListBox(lb, timestampedMessage);
                });
            }
            else
            {
                mAddToListBox(lb, timestampedMessage);
            }
        }

        private static void mAddToListBox(IListBoxAdapter lb, string message)
        {
            lb.AddItem(message);

            // One removal per add keeps the count at MaxItems: with 1000 rows, an add makes 1001
            // and row 0, the oldest, is removed.
            if (lb.ItemCount > MaxItems)
                lb.RemoveAt(0);

            lb.SetTopIndex(lb.ItemCount - 1);
        }

        private static bool IsNoise(string message)
        {
            // Null or empty messages are not noise and go on to be logged.
            if (string.IsNullOrEmpty(message)) return false;

            // Matching is a case-sensitive substring search, so "[CandleCache] HIT key=x" is
            // dropped while "[candlecache] hit" is not.
            return
                message.Contains("[CandleCache] HIT") ||
                message.Contains("[IncomeCache] HIT") ||
                message.Contains("[UserTradesCache] HIT") ||
                message.Contains("[PortfolioSummary] CALLED") ||
                message.Contains("[Analytics.LoadAsync] CALLED") ||
                message.Contains("Before Income") ||
                message.Contains("After Income") ||
                message.Contains("After User Trades") ||
                message.Contains("After Fees") ||
                message.Contains("After Funding") ||
                message.Contains("After Build");
        }
    }
}
