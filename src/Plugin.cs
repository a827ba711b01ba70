/*
 * Shows one line of experience stats on a small semi-transparent HUD: clock time, the last gain,
 * the total gained since the baseline, and an hourly rate. Server messages of type 0x02CF with key
 * 1 carry a running total that sets the baseline on first sight and then updates the total and
 * last gain. Messages of type 0x02CD recompute the rate and redraw only when the clock text or
 * rate changed. The "/tereset" command zeroes the counters. A graphics reset rebuilds the HUD, and
 * drawing is skipped while no HUD exists.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace TimeAndExperience
{
    [WireUpBaseEvents]
    [FriendlyName("Time and Experience")]
    [Guid("34901F13-8FC1-431e-9A08-5AA7C0C24CF3")]
    public class Plugin : PluginBase
    {
        /// <summary>
        /// Clock text from the last redraw, compared in onServerDispatch so the HUD refreshes when
        /// the displayed time changes.
        /// </summary>
        private string formattedTime;
        private DateTime startTime;
        /// <summary>
        /// Zero means no total has been seen yet, so the next reported value becomes the baseline.
        /// </summary>
        private ulong startXP;
        private ulong totalXP;
        private ulong lastXP;
        private ulong xpPerHour;

        private Hud xpHud;
        private Rectangle xpHudRect;

        protected override void Startup()
        {
            xpHudRect = new Rectangle(10, 50, 300, 16);
            startTime = DateTime.Now;
            xpHud = null;
            CreateHud();
            UpdateHud();
        }

        [BaseEvent("CommandLineText")]
        private void onCommandLineText(object sender, ChatParserInterceptEventArgs e)
        {
            if (e.Text == "/tereset") {
                e.Eat = true;
                startTime = DateTime.Now;
                // With startXP zeroed, the next reported total becomes the new baseline instead of
                // a gain.
                startXP = 0;
                lastXP = 0;
                xpPerHour = 0;
                totalXP = 0;
                UpdateHud();
            }
        }

        [BaseEvent("GraphicsReset")]
        private void onGraphicsReset(object sender, EventArgs e)
        {
            Trace.WriteLine("onGraphicsReset()");
            CreateHud();
            UpdateHud();
        }

        [BaseEvent("ServerDispatch")]
        private void onServerDispatch(object sender, NetworkMessageEventArgs e)
        {
            if (e.Message.Type == 0x02CD) {
                ulong rate = 0;
                TimeSpan elapsed = DateTime.Now - startTime;
                // No rate under one minute; the cast truncates minutes, so 3000 gained over 1.5
                // minutes gives 3000 * 60 / 1 = 180000/hr.
                if (elapsed.TotalMinutes >= 1) {
                    rate = (totalXP - startXP) * 60 / (ulong)elapsed.TotalMinutes;
                }
                // Redraws only when something visible would change.
                if (DateTime.Now.ToString("t") != formattedTime || rate != xpPerHour) {
                    xpPerHour = rate;
                    UpdateHud();
                }
            } else if (e.Message.Type == 0x02CF && e.Message.Value<int>("key") == 1) {
                ulong xp = (ulong)e.Message.Value<long>("value");
                if (startXP == 0) {
                    startXP = xp;
                    totalXP = startXP;
                } else {
                    // Gain since the previous total.
                    lastXP = xp - totalXP;
                    totalXP = xp;
                }
                UpdateHud();
            }
        }

        protected override void Shutdown()
        {
            if (xpHud != null) {
                xpHud.Dispose();
            }
        }

        private void CreateHud()
        {
            try {
                // Releases the previous HUD before a graphics reset replaces it.
                if (xpHud != null) {
                    xpHud.Dispose();
                }
                xpHud = Host.Render.CreateHud(xpHudRect);
                xpHud.Enabled = true;
            } catch (Exception ex) {
                // A null HUD makes UpdateHud return early until a later CreateHud succeeds.
                xpHud = null;
                Trace.WriteLine("Failed to Create HUD: " + ex.Message);
            }
        }

        private void UpdateHud()
        {
            if (xpHud == null) {
                return;
            }

            formattedTime = DateTime.Now.ToString("t");
            string text = String.Format("[{0}] {1:N0} | {2:N0} | {3:N0}/hr", formattedTime, lastXP, totalXP - startXP, xpPerHour);

            try {
                xpHud.Clear();
            
                // Alpha 96 of 255 gives a partly transparent gray background behind the text.
                xpHud.Fill(Color.FromArgb(96, Color.Gray));

                xpHud.BeginRender();
                xpHud.BeginText("Times New Roman", 16);
                xpHud.WriteText(text, Color.White);
                xpHud.EndText();
                xpHud.EndRender();
            } catch (Exception ex) {
                Trace.WriteLine("Failed to write to HUD: " + ex.Message);
            }
        }
    }
}
