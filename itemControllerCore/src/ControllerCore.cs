/*
 * Holds the shared state of the partial ControllerCore class: movement status and mode, project
 * details, time stamps, connection and server objects, and retry limits, each starting in a
 * default or unset condition.
 */
using System;
using System.Threading;

using log4net;
using System.Net.Sockets;

using System.Runtime.CompilerServices;
using item.ControllerCore.ScriptEngine;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region Interface Implementation

        /// <summary>
        /// Starts as IDLE, so reads made before any assignment report idle.
        /// </summary>
        private MovementStatus _MovementStatus = MovementStatus.IDLE;
        private MovementMode _MovementMode;
        private string _Name;        

        #endregion
        #region Fields
        internal const int MAXPOSITIONS = 268;
        internal string ProjectName = null;
        internal string ProjectComment = null;

        private Thread ParametrierThread = null;
        private bool InitCompleted = false;

        /// <summary>
        /// Each time stamp starts at DateTime.MinValue, so the time elapsed since it is as large as
        /// DateTime allows until it is first set.
        /// </summary>
        private DateTime LastDrehmomentCheck = DateTime.MinValue;
        private DateTime LastUpdateConnection = DateTime.MinValue;
        private DateTime LastUpdateMovement = DateTime.MinValue;
        private DateTime LastSubscriptionUpdate = DateTime.MinValue;
        private DateTime LastAlwaysReadUpdate = DateTime.MinValue;
        private DateTime LastIdleWork = DateTime.MinValue;

        private const int MaxConnectionAttempts = 3;
        private const int MaxReadErrors = 10;

        /// <summary>
        /// Volatile, like UDPServerRunning below, so each read sees the latest write from any
        /// thread rather than a cached value.
        /// </summary>
        private volatile bool IsUpdatingInhibited = false;
        private ParametrierConnection Connection = null;        
        private double Drehmoment = 0;
        private double Anfahrmoment = 0;
        private double MessfahrtSpeed = 0;
        private int AnfahrmomentTimer = 0;
        private DateTime LastMovementSwitch = DateTime.MinValue;
        private double LastActualSpeed = 0;
        private uint LastInputs = 0;
        /// <summary>
        /// Starts at 10.0, while the other numeric values here start at zero.
        /// </summary>
        private double SollDrehmoment = 10.0;

        private UdpClient PortChecker = null;
        private volatile bool UDPServerRunning = false;
        private DHCPServer DHCPServer = null;
        private global::item.ControllerCore.ScriptEngine.ScriptEngine ScriptEngine = null;

        #endregion
    }
}
