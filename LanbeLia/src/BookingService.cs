/*
 * Runs as a Windows service that polls a web service on a timer and prints new appointments and
 * orders. OnStart reads the branch id, auth code and interval from the config file and starts a
 * repeating timer whose ticks call Running. Running fetches appointments first and then orders.
 * Each Query method builds a dictionary keyed by record id from three JSON row arrays: the records
 * first, then item rows and payment rows attached to their parent by id. After the records are
 * printed, the latest CreateTime among them is passed to the matching Update call. The updating
 * flags and the Monitor lock on the timer keep one batch from overlapping the next.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.ServiceProcess;
using System.Diagnostics;
using GalveTro;
using LanbeLia.Tools;
using LanbeLia.Entity;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace LanbeLia
{
    public partial class BookingService : ServiceBase
    {
        /// <summary>
        /// Read once in OnStart and passed unchanged to every web service call.
        /// </summary>
        private string _branchId;
        private string _authCode;
        /// <summary>
        /// Polling interval in seconds; OnStart multiplies it by 1000 for the timer.
        /// </summary>
        private int _interval;

        /// <summary>
        /// Created once in OnStart and shared by every tick.
        /// </summary>
        private PrintTool printer;

        System.Timers.Timer timer;

        public BookingService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads config and starts the polling timer. A failure here, such as a non-numeric
        /// interval, is logged and fails the start.
        /// </summary>
        protected override void OnStart(string[] args)
        {
           try
            {
                printer = new PrintTool();

                // Clean runs before this start writes its first log line, so at most three older
                // log files remain when the new entries begin.
                LogTool.instance.Clean();
                _branchId = ConfigTool.Read("booking", "branchId");
                _authCode = ConfigTool.Read("booking", "authCode");
                // ConfigTool.Read returns an empty string for a missing key, so an absent interval
                // makes int.Parse throw and the start fails.
                _interval = int.Parse(ConfigTool.Read("booking", "interval"));
                
                timer = new System.Timers.Timer();
                // An interval of 30 gives 30000 ms between ticks.
                timer.Interval = _interval * 1000;
                timer.Elapsed += new System.Timers.ElapsedEventHandler(Running);
                // With AutoReset on, Elapsed fires every interval on a thread-pool thread whether
                // or not the previous tick has finished, which is why Running takes a lock on the
                // timer.
                timer.AutoReset = true;
                timer.Enabled = true;
                timer.Start();
                LogTool.instance.Log("Booking service started.");
            }
            catch (Exception e)
            {
                LogTool.instance.Log(e.Source + "\n" + e.Message + "\n" + e.StackTrace);
                // The exception is rethrown after logging so that the start fails instead of
                // leaving a running service with no timer.
                throw;
            }
        }

        /// <summary>
        /// Appointments are handled before orders; an exception from AppointmentService jumps to
        /// the catch below, so orders are not fetched on that tick.
        /// </summary>
        private void Running(object sender, ElapsedEventArgs e)
        {
            // A tick that fires while the last one still prints is skipped, so nothing prints twice.
            if (!System.Threading.Monitor.TryEnter(sender)) return;
            try
            {
                LogTool.instance.Log("Start fetching data...");

                AppointmentService();
                OrderService();

                LogTool.instance.Log("Finished fetching data...");
            }
            catch (Exception me)
            {
                // Exceptions are logged and not rethrown, so the timer keeps running and the next
                // tick tries again.
                LogTool.instance.Log(me.Source + "\n" + me.Message + "\n" + me.StackTrace);
            }
            finally
            {
                // Reached only after TryEnter succeeded, so the lock is released even when a fetch
                // or print fails.
                System.Threading.Monitor.Exit(sender);
            }
        }

        /// <summary>
        /// Set only around the status report, so a tick that sees it true returns before fetching.
        /// </summary>
        bool updatingOrder = false;
        private void OrderService()
        {
            if (updatingOrder) return;

            Dictionary<string, OrderEntity> orders = QueryOrdersFromWS();

            // An empty result comes from the "ERROR: No data" reply or from zero rows; nothing is
            // printed or reported.
            if (orders.Count == 0) return;

            LogTool.instance.Log("Received " + orders.Count + " orders.");

            // The start value is earlier than any real CreateTime, so the first order always
            // replaces it. latestInStr keeps the server's own text, not a reformatted date. For
            // example, with three orders whose times come in the order t1, t3, t2 and t1 < t2 <
            // t3, latestInStr ends as t3's string.
            DateTime compare = new DateTime(1997, 1, 1);
            string latestInStr = "";
            foreach (string key in orders.Keys)
            {
                LogTool.instance.Log("Printing order: " + orders[key].Id + "\t(" + orders[key].Items.Count + ").");
                // The order is printed before its CreateTime is parsed, so a value that cannot be
                // parsed still gets printed. The exception then stops the loop, and no status is
                // reported for this batch.
                printer.PrintOrder(orders[key]);
                DateTime dateTime = DateTime.Parse(orders[key].CreateTime);
                LogTool.instance.Log(compare.ToString() + " " + dateTime.ToString() + " " + DateTime.Compare(compare, dateTime));

                // Only a strictly later time replaces the kept one; on a tie the first order seen
                // keeps its string.
                if (DateTime.Compare(compare, dateTime) < 0)
                {
                    compare = dateTime;
                    latestInStr = orders[key].CreateTime;
                }
            }

            // The flag stays true only while the report runs. On failure it is cleared and the
            // exception propagates, so the next tick fetches and prints these orders again.
            updatingOrder = true;
            // The loop body runs at most once, because success and failure both clear the flag.
            while (updatingOrder)
            {
                try
                {
                    LogTool.instance.Log("Updating order: " + latestInStr);
                    UpdatePrintedOrdersStatus(latestInStr);
                    updatingOrder = false;
                }
                catch (Exception me)
                {
                    updatingOrder = false;
                    // The wrapper carries only the inner message and reaches the catch in Running.
                    throw new Exception("Update order failed: " + me.Message);
                }
            }
        }

        bool updatingAppointment = false;
        private void AppointmentService()
        {
            // Same guard as in OrderService, for appointments.
            if (updatingAppointment) return;

            Dictionary<string, ApptEntity> appointments = QueryAppointmentsFromWS();

            if (appointments.Count == 0) return;

            LogTool.instance.Log("Received " + appointments.Count + " appointments.");

            // Keeps the latest appointment CreateTime in the same way as OrderService, including
            // the server's original text.
            DateTime compare = new DateTime(1997, 1, 1);
            string latestInStr = "";
            foreach (string key in appointments.Keys)
            {
                LogTool.instance.Log("Printing appointment: " + appointments[key].ApptId + "\t(" + appointments[key].Items.Count + ").");
                // Printed before its time is parsed, as with orders.
                printer.PrintAppointment(appointments[key]);
                DateTime dateTime = DateTime.Parse(appointments[key].CreateTime);
                LogTool.instance.Log(compare.ToString() + " " + dateTime.ToString() + " " + DateTime.Compare(compare, dateTime));

                if (DateTime.Compare(compare, dateTime) < 0)
                {
                    compare = dateTime;
                    latestInStr = appointments[key].CreateTime;
                }
            }

            // Same flag rule as for orders: a failed report clears it, so the next tick tries again.
            updatingAppointment = true;
            while (updatingAppointment)
            {
                try
                {
                    LogTool.instance.Log("Updating appointment: " + latestInStr);
                    UpdatePrintedAppointmentStatus(latestInStr);
                    updatingAppointment = false;
                }
                catch (Exception me)
                {
                    updatingAppointment = false;
                    throw new Exception("Update appointment failed: " + me.Message);
                }
            }
        }

        /// <summary>
        /// Sends the branch, auth code and latest printed CreateTime. A reply with a non-empty
        /// "error" field is turned into an exception for OrderService.
        /// </summary>
        private void UpdatePrintedOrdersStatus(string latestInStr)
        {
            try
            {
                WebService ws = new WebService();
                JObject json = ws.OrdersAutoPrintingUpdateTimes(_branchId, _authCode, latestInStr);

                if (!String.IsNullOrEmpty(json["error"].ToString()))
                {
                    throw new Exception(json["error"].ToString());
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The appointment counterpart of UpdatePrintedOrdersStatus, with the same error rule.
        /// </summary>
        private void UpdatePrintedAppointmentStatus(string latestInStr)
        {
            try
            {
                WebService ws = new WebService();
                JObject json = ws.ApptsAutoPrintingUpdateTimes(_branchId, _authCode, latestInStr);

                if (!String.IsNullOrEmpty(json["error"].ToString()))
                {
                    throw new Exception(json["error"].ToString());
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads order rows from "data1" by column position, then item rows from "data2" and
        /// payment rows from "data3". Column 0 of each item and payment row holds the id of its
        /// parent order. An "error" of exactly "ERROR: No data" yields an empty dictionary; any
        /// other non-empty error throws.
        /// </summary>
        private Dictionary<string, OrderEntity> QueryOrdersFromWS()
        {
            Dictionary<string, OrderEntity> orders;

            try
            {
                orders = new Dictionary<string, OrderEntity>();

                WebService ws = new WebService();
                JObject json = ws.OrdersAutoPrintingQuery(_branchId, _authCode, "1");

                if (String.IsNullOrEmpty(json["error"].ToString()))
                {
                    // 1. Orders
                    JArray dataset = (JArray)json["data1"];
                    for (int i = 0; i < dataset.Count; i++)
                    {
                        OrderEntity order = new OrderEntity
                        {
                            Id = dataset[i][0].ToString(),
                            ShortId = dataset[i][1].ToString(),
                            OrderNumber = dataset[i][2].ToString(),
                            DailyNumber = dataset[i][3].ToString(),
                            BranchName = dataset[i][4].ToString(),
                            CustomerName = dataset[i][5].ToString(),
                            CreateTime = dataset[i][6].ToString(),
                            IsPaid = dataset[i][7].ToString(),
                            Price = dataset[i][8].ToString(),
                            TotalPrice = dataset[i][9].ToString(),
                            PaymentMethod = dataset[i][10].ToString(),
                            Note = dataset[i][11].ToString(),
                            Phone = dataset[i][12].ToString(),
                            Source = dataset[i][13].ToString()
                        };

                        // Dictionary.Add throws ArgumentException if two rows share an Id.
                        orders.Add(order.Id, order);
                    }

                    // 2. Items
                    JArray items = (JArray)json["data2"];
                    for (int i = 0; i < items.Count; i++)
                    {
                        OrderItemEntity item = new OrderItemEntity
                        {
                            OrderId = items[i][0].ToString(),
                            Name = items[i][1].ToString(),
                            Quantity = items[i][2].ToString(),
                            Price = items[i][3].ToString(),
                            Note = items[i][4].ToString()
                        };

                        // Throws KeyNotFoundException when an item names an order that is absent
                        // from data1.
                        orders[item.OrderId].Items.Add(item);
                    }

                    // 3. Details
                    JArray histories = (JArray)json["data3"];
                    for (int i = 0; i < histories.Count; i++)
                    {
                        OrderPaymentHistoryEntity history = new OrderPaymentHistoryEntity
                        {
                            OrderId = histories[i][0].ToString(),
                            Amount = histories[i][1].ToString(),
                            Method = histories[i][2].ToString(),
                            CreateTime = histories[i][3].ToString(),
                            Status = histories[i][4].ToString()
                        };

                        // Same lookup rule as for items: the payment's OrderId must match a row in
                        // data1.
                        orders[history.OrderId].PaymentHistories.Add(history);
                    }
                }
                else
                {
                    if (!"ERROR: No data".Equals(json["error"].ToString()))
                    {
                        throw new Exception(json["error"].ToString());
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }

            return orders;
        }

        /// <summary>
        /// Same shape as QueryOrdersFromWS, but with appointment columns and keyed by ApptId.
        /// </summary>
        private Dictionary<string, ApptEntity> QueryAppointmentsFromWS()
        {
            Dictionary<string, ApptEntity> appointments;
            try
            {
                appointments = new Dictionary<string, ApptEntity>();

                WebService ws = new WebService();
                JObject json = ws.ApptsAutoPrintingQuery(_branchId, _authCode);

                if (String.IsNullOrEmpty(json["error"].ToString()))
                {
                    // 1. Appts
                    JArray dataset = (JArray)json["data1"];
                    for (int i = 0; i < dataset.Count; i++)
                    {
                        ApptEntity appt = new ApptEntity
                        {
                            ApptId = dataset[i][0].ToString(),
                            ApptShortId = dataset[i][1].ToString(),
                            BranchName = dataset[i][2].ToString(),
                            CustomerName = dataset[i][3].ToString(),
                            ApptStartTime = dataset[i][4].ToString(),
                            CreateTime = dataset[i][5].ToString(),
                            IsConfirmed = dataset[i][6].ToString(),
                            ApptEndTime = dataset[i][7].ToString(),
                            ApptSource = dataset[i][8].ToString(),
                            NumOfPeople = dataset[i][9].ToString(),
                            Note = dataset[i][10].ToString(),
                            CustomerPhone = dataset[i][11].ToString()
                        };

                        appointments.Add(appt.ApptId, appt);
                    }

                    // 2. Items
                    JArray items = (JArray)json["data2"];
                    for (int i = 0; i < items.Count; i++)
                    {
                        ItemEntity item = new ItemEntity
                        {
                            ApptId = items[i][0].ToString(),
                            Name = items[i][1].ToString(),
                            Quantity = items[i][2].ToString(),
                            RequiredStuff = items[i][3].ToString()
                        };

                        // Throws KeyNotFoundException when the ApptId is not among the data1 rows.
                        appointments[item.ApptId].Items.Add(item);
                    }

                    // 3. Details
                    JArray details = (JArray)json["data3"];
                    for (int i = 0; i < details.Count; i++)
                    {
                        PaymentHistoryEntity detail = new PaymentHistoryEntity
                        {
                            ApptId = details[i][0].ToString(),
                            Amount = details[i][1].ToString(),
                            Method = details[i][2].ToString(),
                            CreateTime = details[i][3].ToString(),
                            Status = details[i][4].ToString()
                        };

                        appointments[detail.ApptId].PaymentHistories.Add(detail);
                    }
                }
                else
                {
                    if (!"ERROR: No data".Equals(json["error"].ToString()))
                    {
                        throw new Exception(json["error"].ToString());
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }

            return appointments;
        }

        /// <summary>
        /// Stopping the timer prevents new ticks, but a tick already running goes on. Exceptions
        /// are ignored, for example when timer is still null because OnStart failed before creating
        /// it.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                timer.Stop();
                LogTool.instance.Log("Booking service stopped.");
            }
            catch (Exception me)
            {
            }
        }
    }

}
