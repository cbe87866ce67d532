/*
 * Links trading blocks to an MT4 terminal through files. Each command becomes an empty file whose
 * name carries the command, written to <terminal>\experts\files\qs. A thread-pool loop started in
 * InitBlock polls the done subfolder for replies named done.<id>.<result>.qscmd. Position commands
 * get a new GUID id and an UpdateItem in pendingUpdates; the watcher takes that entry out when the
 * matching reply appears and raises PositionFilled or PositionUpdated. Account queries either read
 * AccountInfo.txt from the done folder, or write an AC command and wait for the watcher to fill
 * accountInfoCache. Both folder paths come from the MT4TerminalPath connector and are cached until
 * an endpoint is attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using DCRF.Common.Connection;
using DCRF.Common.Primitive;

using BRAVEBEX.BaseBlocks.Common;
using System.Threading;

using System.IO;

namespace BRAVEBEX.BaseBlocks.Account.Impl
{
    /// <summary>
    /// The MT4TerminalPath connector's value is the terminal folder, read as a String by both path
    /// properties.
    /// </summary>
    [BlockId("MT4Account")]
    [BlockConnector("MT4TerminalPath")]
    public class MT4Account : AccountBase
    {
        /// <summary>
        /// Set by Dispose; the watcher tests it before each 100 ms poll and leaves its loop once it
        /// is true.
        /// </summary>
        private Boolean isStopped = false;
        // Filled by service calls while the watcher thread reads and removes its entries.
        private ConcurrentDictionary<String, UpdateItem> pendingUpdates = new ConcurrentDictionary<string, UpdateItem>();
        // Filled by the watcher thread while GetAccountInfo reads it.
        private ConcurrentDictionary<String, String> accountInfoCache = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Cached folder paths. Null means the next read rebuilds the path from the connector. An
        /// empty string, cached when the connector had no value, makes the watcher skip every poll
        /// until an endpoint attach clears the cache.
        /// </summary>
        private String commandFilesPathCache = null;
        private String resultFilesPathCache = null;

        #region Public interface

        public MT4Account(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

        public override void InitBlock()
        {
            // Clearing both caches on attach makes the next read of either path use the newly
            // attached terminal folder.
            Connectors["MT4TerminalPath"].EndPointAttached += new EndPointDelegate(MT4Account_EndPointAttached);

            // The watcher starts before any path may be known, so it idles while the path is
            // empty.
            ThreadPool.QueueUserWorkItem(new WaitCallback(outFileWatcher), null);
        }

        private void MT4Account_EndPointAttached(String endpointKey, String connectorKey)
        {
            resultFilesPathCache = null;
            commandFilesPathCache = null;
        }

        public override void Dispose()
        {
            base.Dispose();
            // The watcher sees the flag at its next check, up to about 100 ms after this call.
            isStopped = true;
        }

        #endregion

        #region Private

        /// <summary>
        /// Every 100 ms this lists *.qscmd files in the done folder, handles only those whose name
        /// begins with done., and splits the rest of the name at dots.
        /// </summary>
        private void outFileWatcher(Object arg)
        {
            while (!isStopped)
            {
                Thread.Sleep(100);

                // Read through the property each round, so a path reset by an endpoint attach
                // takes effect on the next poll.
                String path = resultFilesPath;

                if (path == null || path == "")
                {
                    continue;
                }

                if (!Directory.Exists(path))
                {
                    // A missing folder is logged through the LogWebEvent block and the method
                    // returns, so polling ends for the rest of the block's life.
                    blockWeb["LogWebEvent"].ProcessRequest("Invalid path provided to MT4Account: " + path);
                    return;
                }

                String[] files = Directory.GetFiles(path, "*.qscmd");
                foreach (String fileFull in files)
                {
                    // Directory.GetFiles returns full paths, so the prefix is tested on the file
                    // name.
                    if (!Path.GetFileName(fileFull).StartsWith("done."))
                    {
                        continue;
                    }
                    // Deleting before parsing means the next poll will not see the same reply
                    // again.
                    File.Delete(fileFull);

                    // Substring(5) drops the done. prefix, so done.<id>.1234.qscmd becomes
                    // <id>.1234.qscmd. Ids from Guid.ToString() contain hyphens but no dots, so
                    // the first dot ends the id.
                    String file = Path.GetFileName(fileFull).Substring(5);

                    int firstIndex = file.IndexOf(".");
                    String action = file.Substring(0, firstIndex);

                    // Example: done.AC.M.P.12.5.qscmd gives the key M.P and the value 12.5, since
                    // the value takes everything after the third dot.
                    if (action == "AC")
                    {
                        //Format: AC.mode.parameter.value

                        int secondIndex = file.IndexOf(".", firstIndex + 1);
                        int thirdIndex = file.IndexOf(".", secondIndex + 1);

                        String mode = file.Substring(firstIndex + 1, thirdIndex - firstIndex - 1);

                        String value = file.Substring(thirdIndex + 1);
                        value = value.Replace(".qscmd", "");

                        // Keyed by "mode.parameter", the text between the first and third
                        // separators; GetAccountInfo waits on this cache.
                        accountInfoCache[mode] = value;
                    }
                    else
                    {
                        #region Process Position values

                        // The first token is the id given when the command was written; its entry is
                        // taken out, and a reply with no pending entry (e.g. left from an earlier run)
                        // is skipped.
                        UpdateItem info;
                        if (!pendingUpdates.TryRemove(action, out info))
                        {
                            continue;
                        }

                        // The result is all text after the id with the extension removed, so it
                        // may itself contain dots, such as a decimal.
                        String result = file.Substring(firstIndex + 1);
                        result = result.Replace(".qscmd", "");

                        switch (info.Type)
                        {
                            #region OpenPosition return value

                            // This case answers OpenPosition. PositionFilled receives the stored
                            // PositionData's Id, this account's id and the result text.
                            case PositionUpdateType.Unknown:

                                PositionData position = info.UpdatedValues[0] as PositionData;

                                //When position is not opened
                                if (result == "-1") result = null;
                                Connectors["PositionFilled"].Raise(position.Id, base.Id, result);
                                break;

                            #endregion

                            #region UpdatePosition return values

                            case PositionUpdateType.UpdateData:

                                // Several values are joined by '_'; for example a_b_c becomes
                                // three strings, which are raised in place of the stored values.
                                String[] returnedValues = result.Split('_');

                                Connectors["PositionUpdated"].Raise(info.PosId, info.Type, returnedValues);

                                break;

                            case PositionUpdateType.UpdateStopLoss:
                            case PositionUpdateType.UpdateTakeProfit:
                            case PositionUpdateType.UpdatePrice:
                            case PositionUpdateType.UpdateExpirationDate:
                            case PositionUpdateType.PartialClose:
                            case PositionUpdateType.Close:
                            case PositionUpdateType.Cancel:

                                // A false result raises nothing, so listeners hear only of updates
                                // the terminal reports as done. The values raised are the ones the
                                // caller sent, not values read back.
                                Boolean succeeded = Boolean.Parse(result);
                                if (succeeded)
                                {
                                    Connectors["PositionUpdated"].Raise(info.PosId, info.Type, info.UpdatedValues);
                                }

                                break;

                            #endregion
                        }

                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Built once as &lt;terminal&gt;\experts\files\qs. A null connector value caches an empty
        /// string; Path.Combine then leaves only the file name, so commands land in the current
        /// directory until the cache is cleared.
        /// </summary>
        private String commandFilesPath
        {
            get
            {
                if (commandFilesPathCache == null)
                {
                    String path = (String)Connectors["MT4TerminalPath"].Value;
                    if (path != null)
                    {
                        path = Path.Combine(path, "experts");
                        path = Path.Combine(path, "files");
                        path = Path.Combine(path, "qs");
                    }
                    else
                    {
                        path = "";
                    }

                    commandFilesPathCache = path;
                }

                return commandFilesPathCache;
            }
        }

        /// <summary>
        /// Same as commandFilesPath plus a done subfolder, where the watcher finds replies and
        /// GetAccountInfo reads AccountInfo.txt.
        /// </summary>
        private String resultFilesPath
        {
            get
            {
                if (resultFilesPathCache == null)
                {
                    String path = (String)Connectors["MT4TerminalPath"].Value;
                    if (path != null)
                    {
                        path = Path.Combine(path, "experts");
                        path = Path.Combine(path, "files");
                        path = Path.Combine(path, "qs");
                        path = Path.Combine(path, "done");
                    }
                    else
                    {
                        path = "";
                    }

                    resultFilesPathCache = path;
                }

                return resultFilesPathCache;
            }
        }

        /// <summary>
        /// The file is created empty and closed at once; the whole command lives in the file name,
        /// with .qscmd appended.
        /// </summary>
        private void createCommandFile(String name)
        {
            StreamWriter writer = File.CreateText(Path.Combine(commandFilesPath, name) + ".qscmd");
            writer.Close();
        }

        #endregion

        /// <summary>
        /// Writes an OP command with hyphen-separated fields in this order: new id, two-letter side
        /// code, instrument, volume, price, stop loss, take profit, expiration, slippage, comments.
        /// The PositionData is kept so the reply can be raised with its Id.
        /// </summary>
        [BlockService]
        public void OpenPosition(PositionData order)
        {
            UpdateItem info = new UpdateItem();
            info.UpdatedValues = new Object[] { order };
            info.Type = PositionUpdateType.Unknown;

            String id = Guid.NewGuid().ToString();
            String template = "OP-{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}-{9}";

            String type = "";
            // Any order type other than these four leaves the code empty, giving two hyphens in a
            // row in the name.
            switch (order.Type)
            {
                case OrderType.MarketLong:
                    type = "MB";
                    break;
                case OrderType.MarketShort:
                    type = "MS";
                    break;
                case OrderType.PendingLong:
                    type = "PB";
                    break;
                case OrderType.PendingShort:
                    type = "PS";
                    break;
            }

            template = String.Format(template, id, type, order.Instrument, order.Volume, order.OrderPrice, order.StopLoss, order.TakeProfit, 
                order.ExpirationTimeStamp, order.AllowedSlippage, order.Comments);

            // Registered before the file exists, so a reply can never arrive ahead of its entry.
            pendingUpdates[id] = info;

            createCommandFile(template);
        }

        /// <summary>
        /// extId is the terminal's own order id and goes into the command after the request id.
        /// posId is kept in the UpdateItem so the reply can be raised under it.
        /// </summary>
        [BlockService]
        public void UpdatePosition(Guid posId, String extId, PositionUpdateType updateType, Object[] newValues)
        {
            String mt4Id = extId;

            // These closes are reported at once, with no command file and no reply awaited.
            if (updateType == PositionUpdateType.CloseStopLoss || updateType == PositionUpdateType.CloseTakeProfit)
            {
                //Instant update
                Connectors["PositionUpdated"].Raise(posId, updateType, newValues);
            }
            else
            {
                String id = Guid.NewGuid().ToString();

                String template = null;

                // Each case casts newValues[0] to the type its command needs, so callers must pass
                // a boxed Double, or a DateTime for the expiration. For example, UpdateStopLoss
                // with 1.2345 for order 77 writes US-<id>-77-1.2345 in the current culture's
                // number format.
                switch (updateType)
                {
                    case PositionUpdateType.UpdateTakeProfit:
                        Double takeProfit = (Double)newValues[0];
                        template = String.Format("UT-{0}-{1}-{2}", id, mt4Id, takeProfit);
                        break;
                    case PositionUpdateType.UpdateStopLoss:
                        Double stopLoss = (Double)newValues[0];
                        template = String.Format("US-{0}-{1}-{2}", id, mt4Id, stopLoss);
                        break;
                    case PositionUpdateType.UpdatePrice:
                        Double price = (Double)newValues[0];
                        template = String.Format("UP-{0}-{1}-{2}", id, mt4Id, price);
                        break;
                    case PositionUpdateType.UpdateExpirationDate:
                        DateTime expirationDate = (DateTime)newValues[0];
                        // Hours and minutes are joined by a dot, which keeps the name free of
                        // colons; colons are not allowed in Windows file names.
                        template = String.Format("UX-{0}-{1}-{2}", id, mt4Id, expirationDate.ToString("yyyy.MM.dd HH.mm"));
                        break;
                    case PositionUpdateType.Close:
                        template = String.Format("CL-{0}-{1}", id, mt4Id);
                        break;
                    case PositionUpdateType.PartialClose:
                        Double closeAmount = (Double)newValues[0];
                        template = String.Format("CP-{0}-{1}-{2}", id, mt4Id, closeAmount);
                        break;
                    case PositionUpdateType.Cancel:
                        template = String.Format("CN-{0}-{1}", id, mt4Id);
                        break;
                    case PositionUpdateType.UpdateData:
                        template = String.Format("UD-{0}-{1}", id, mt4Id);
                        break;
                }

                // Update types without a case above leave template null, so nothing is registered
                // or written.
                if (template != null)
                {
                    UpdateItem info = new UpdateItem();
                    info.UpdatedValues = newValues;
                    info.Type = updateType;
                    info.PosId = posId;

                    pendingUpdates[id] = info;

                    createCommandFile(template);
                }
            }
        }

        [BlockService]
        public String GetAccountInfo(AccountInfoMode mode, Object parameter)
        {
            if (mode == AccountInfoMode.Balance || mode == AccountInfoMode.Equity
                || mode == AccountInfoMode.Profit || mode == AccountInfoMode.FreeMargin || mode == AccountInfoMode.Credit)
            {
                String accountInfoFile = Path.Combine(resultFilesPath, "AccountInfo.txt");
                String[] accountInfo = new String[0];
                int tries = 0;
                // Retries until the file has exactly five lines, about 11 reads 10 ms apart, then
                // gives null.
                while (accountInfo.Length != 5)
                {
                    //Wait a little (maybe write still didn't finish or it wasn't able to open the file because some other program has it open (not exclusive))
                    if (tries > 10)
                    {
                        return null;
                    }

                    Thread.Sleep(10);

                    try
                    {
                        accountInfo = File.ReadAllLines(accountInfoFile);
                    }
                    catch (IOException)
                    {
                        // The terminal has the file open or has not written it yet: read again.
                    }
                    tries++;
                }

                if (mode == AccountInfoMode.Balance) return accountInfo[0];
                if (mode == AccountInfoMode.Credit) return accountInfo[1];
                if (mode == AccountInfoMode.Equity) return accountInfo[2];
                if (mode == AccountInfoMode.Profit) return accountInfo[3];
                if (mode == AccountInfoMode.FreeMargin) return accountInfo[4];
            }

            // Built the same way the watcher builds its key; for example, mode M with parameter 5
            // gives M.5, and a null parameter gives M.null.
            String key = mode.ToString() + "." + (parameter == null ? "null" : parameter.ToString());
            // Once cached, a key is answered from memory without a new command. It changes only
            // when the watcher stores another reply for it.
            if (accountInfoCache.ContainsKey(key))
            {
                return accountInfoCache[key];
            }
            else
            {
                String template = String.Format("AC-{0}-{1}", mode, (parameter == null ? "null" : parameter));
                createCommandFile(template);

                // Spins until the watcher thread stores the key, with no time limit.
                do { } while (!accountInfoCache.ContainsKey(key));

                return accountInfoCache[key];
            }
        }
    }

    /// <summary>
    /// Kept in pendingUpdates from the time a command is written until its reply arrives. It holds
    /// the update type, the position id (left empty for opens, whose PositionData in UpdatedValues
    /// carries the id) and the values to raise on success.
    /// </summary>
    class UpdateItem
    {
        public Guid PosId = Guid.Empty;
        public PositionUpdateType Type = PositionUpdateType.Close;
        public Object[] UpdatedValues = null;
    }
}
