/*
 * Implements IWagonCommands with handlers that have empty bodies, so reporting calls return
 * without doing anything. The private PushTelemetry posts a JSON event batch to the server,
 * authenticated with a ticket from the provider set by SetTicketProvider, but only when the
 * EnableTelemetry setting is true.
 */
using Contracts;
using Effects;
using Layout;
using Protocols;
using Rendering;
using Support;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;

namespace Presentation
{
    class StatsReporter : IWagonCommands
    {
        #region IWagonCommands

        bool UnsentTelemetry = false;
        string Platform = null;
        string Backend = null;
        Int64 LoadTime = 0;
        string Model = null;
        IGameClient Ticket;

        public StatsReporter()
        {

        }

        /// <summary>
        /// Must be called before PushTelemetry runs, because that method calls
        /// Ticket.GetAuthTicket. If Ticket is still null, the exception lands in its catch block
        /// and only a log line is written.
        /// </summary>
        public void SetTicketProvider(IGameClient provider)
        {
            Ticket = provider;
        }

        public void OnItemEvent(Kind kind, ItemKind itemKind, int count, float value, bool flag)
        {
        }

        public void ReportGeneration(ulong id, Tower tower, long time, ulong value1, ulong value2, ulong value3, ulong value4)
        {
        }

        public void OnSessionStats(StatisticsRecord stats, SaveCode saveCode, int level, int score, bool completed, float duration, long time, int count, ToolKind tool)
        {
        }

        public void ReportLoadingTimes(List<long> ids)
        {
        }

        public void Reset()
        {
        }

        #endregion

        /// <summary>
        /// Being async void, it cannot be awaited by callers. Any exception, including a failure of
        /// the HTTP post, is caught inside and logged as an error.
        /// </summary>
        private async void PushTelemetry(string Data)
        {
            try
            {
                if (GameContext.GetCurrent().GetSettings().GetBool("EnableTelemetry", false))
                {
                    Console.WriteLine(Data);

                    using (HttpClient Client = new HttpClient())
                    {
                        string TicketString = Ticket.GetAuthTicket(false);
                        // Data is inserted as-is between the brackets, so it must already be one
                        // or more comma-separated JSON objects. For example, Data {"a":1} gives
                        // the body { "events" : [{"a":1}] }.
                        var response = await Client.PostAsync(
                        GameContext.ServerUrl() + "/statEvent?build=" + GameVersion.BuildVersionString() + "&ticket=" + TicketString,
                        new StringContent("{ \"events\" : [" + Data + "] }", System.Text.Encoding.UTF8, "application/json")
                            );
                    }
                }
            }
            catch (Exception)
            {
                Log.Write("Failed to send stats data", Log.LogLevel.Error);
            }
        }
    }
}
