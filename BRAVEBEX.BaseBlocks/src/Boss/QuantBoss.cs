/*
 * Builds the trading pipeline as a private inner web of blocks and hands out the ids of its parts.
 * InitBlock adds the tick, account, rule, position, indicator and position-store blocks, plus two
 * general-manager blocks, and then wires their connectors. Ticks fan out to the indicator, rule
 * and position managers, and rules and position managers read indicators. Position requests pass
 * through the position store to the account, and fills and updates come back from the account to
 * the store. Last, the two manager blocks get their own webs, and the visualizer web is linked to
 * the canvas and indicator webs. The id getters return Guid.Empty until InitBlock has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DCRF.Common.Interface;
using DCRF.Common.Attributes;
using DCRF.Common.Connection;
using DCRF.Common.Primitive;
using DCRF.Common.Support;
using DCRF.Common.Core;

using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Boss
{
    [BlockConnector("LogEvent")]
    [BlockId("QuantBoss")]
    public class QuantBoss : BlockBase
    {
        private const string product = "QuantStudio";

        /// <summary>
        /// Ids of the blocks added to the inner web. Each stays Guid.Empty until InitBlock assigns
        /// it.
        /// </summary>
        private Guid accountManager = Guid.Empty;
        private Guid ruleManager = Guid.Empty;
        private Guid positionManager = Guid.Empty;
        private Guid indicatorManager = Guid.Empty;
        private Guid positionDB = Guid.Empty;
        private Guid tickServer = Guid.Empty;
        private Guid visualizerManager = Guid.Empty;
        private Guid canvasManager = Guid.Empty;

        public QuantBoss(Guid id, IContainerBlockWeb parent) : base(id, parent)
        {

        }

        public override void InitBlock()
        {
            // The inner web must exist before any block is added to it. It hangs under this
            // block's own web.
            innerWeb = new BlockWeb("QuantBossM", blockWeb, this);

            CID cidTickSource = CID.New("TickManager");
            CID cidIndicatorManager = CID.New("IndicatorManager");
            CID cidRuleManager = CID.New("RuleManager");
            CID cidPositionManager = CID.New("PositionManager");
            CID cidPositionDB = CID.New("PositionDB");
            CID cidAccountManager = CID.New("AccountManager");
            // The visualizer and canvas managers both come from this one GeneralManager CID, so
            // they are two blocks of the same type told apart only by their ids.
            CID cidVisualizer = CID.New("GeneralManager");

            tickServer = innerWeb.AddBlock(cidTickSource);
            accountManager = innerWeb.AddBlock(cidAccountManager);
            ruleManager = innerWeb.AddBlock(cidRuleManager);
            positionManager = innerWeb.AddBlock(cidPositionManager);
            indicatorManager = innerWeb.AddBlock(cidIndicatorManager);
            positionDB = innerWeb.AddBlock(cidPositionDB);
            visualizerManager = innerWeb.AddBlock(cidVisualizer);
            canvasManager = innerWeb.AddBlock(cidVisualizer);

            // Each tick from the tick source is handed to all three consumers, so indicators,
            // rules and position monitors work from the same tick.
            innerWeb[tickServer]["NewTick"].AttachEndPoint(indicatorManager, "ProcessTick");
            innerWeb[tickServer]["NewTick"].AttachEndPoint(ruleManager, "ProcessTick");
            innerWeb[tickServer]["NewTick"].AttachEndPoint(positionManager, "ProcessTick");

            innerWeb[ruleManager]["OpenPosition"].AttachEndPoint(positionManager, "CheckNewPosition");
            innerWeb[ruleManager]["GetIndicatorReference"].AttachEndPoint(indicatorManager, "GetIndicatorReference");
            innerWeb[ruleManager]["GetIndicatorValue"].AttachEndPoint(indicatorManager, "GetIndicatorValue");

            // Fills and updates flow from the account back into the position store. This closes
            // the loop opened by the store's OpenPosition and UpdatePosition requests wired just
            // below.
            innerWeb[accountManager]["PositionFilled"].AttachEndPoint(positionDB, "OnPositionFilled");
            innerWeb[accountManager]["PositionUpdated"].AttachEndPoint(positionDB, "OnPositionUpdated");

            innerWeb[positionDB]["OpenPosition"].AttachEndPoint(accountManager, "OpenPosition");
            innerWeb[positionDB]["UpdatePosition"].AttachEndPoint(accountManager, "UpdatePosition");

            // The position manager opens and updates positions only through the position store,
            // which forwards them to the account. It reads account info from the account directly.
            innerWeb[positionManager]["OpenPosition"].AttachEndPoint(positionDB, "OpenPosition");
            innerWeb[positionManager]["UpdatePosition"].AttachEndPoint(positionDB, "UpdatePosition");
            innerWeb[positionManager]["GetIndicatorReference"].AttachEndPoint(indicatorManager, "GetIndicatorReference");
            innerWeb[positionManager]["GetIndicatorValue"].AttachEndPoint(indicatorManager, "GetIndicatorValue");
            innerWeb[positionManager]["GetAccountInfo"].AttachEndPoint(accountManager, "GetAccountInfo");
            innerWeb[positionManager]["GetOpenPositions"].AttachEndPoint(positionDB, "GetOpenPositions");
            innerWeb[positionManager]["GetOpenPosition"].AttachEndPoint(positionDB, "GetOpenPosition");

            //create visualizer inner web
            innerWeb[visualizerManager].ProcessRequest("CreateInnerWeb", new object[] { "VisualizerManagerWeb" });
            // Both manager webs must exist before the meta-service requests below read them back.
            innerWeb[canvasManager].ProcessRequest("CreateInnerWeb", new object[] { "CanvasManagerWeb" });

            // The Type meta-service result is taken as the block's inner web. The as cast gives
            // null for anything else, and the Connect calls below would then throw.
            IBlockWeb visualizerManagerWeb = innerWeb[visualizerManager].ProcessRequest("ProcessMetaService", new object[] { BlockMetaServiceType.Type, null, null }) as IBlockWeb;
            IBlockWeb canvasManagerWeb = innerWeb[canvasManager].ProcessRequest("ProcessMetaService", new object[] { BlockMetaServiceType.Type, null, null }) as IBlockWeb;
            IBlockWeb indicatorManagerWeb = innerWeb[indicatorManager].ProcessRequest("ProcessMetaService", new object[] { BlockMetaServiceType.Type, null, null }) as IBlockWeb;

            // The visualizer web is linked to the canvas web and the indicator manager's web, each
            // under that web's own id.
            visualizerManagerWeb.Connect(canvasManagerWeb, canvasManagerWeb.Id);
            visualizerManagerWeb.Connect(indicatorManagerWeb, indicatorManagerWeb.Id);
        }

        [BlockService()]
        public void test()
        {
            Connectors["ConsoleWrite"].ProcessRequest("Hello World!");
        }

        [BlockService]
        public Guid GetTickServerId()
        {
            return tickServer;
        }

        [BlockService]
        public Guid GetIndicatorManagerId()
        {
            return indicatorManager;
        }

        [BlockService]
        public Guid GetRuleManagerId()
        {
            return ruleManager;
        }

        [BlockService]
        public Guid GetAccountManagerId()
        {
            return accountManager;
        }

        [BlockService]
        public Guid GetPositionManagerId()
        {
            return positionManager;
        }

        [BlockService]
        public object GetStats(Guid elementId, StatLevel level)
        {
            // Returns a dictionary with one entry: the element's id mapped to the Hashtable its
            // GetStats returns for the given level. The id must name a block in the inner web, and
            // any other return type makes the cast throw.
            Dictionary<Guid, Hashtable> stats = new Dictionary<Guid,Hashtable>();

            Hashtable elementStat = (Hashtable)innerWeb[elementId].ProcessRequest("GetStats", level);
            stats.Add(elementId, elementStat);

            return stats;
        }
    }
}
