/*
 * Holds one status snapshot (a status word, mode and identification enums, an error count and
 * three positions) behind a single private lock, so reads and writes from different threads never
 * interleave on a field. Four Boolean flags are not stored but computed from bits of the stored
 * status word. Clone copies every field under the lock into an independent instance. Serialize and
 * Deserialize move nine of the values through a binary stream in a fixed order that both sides
 * must keep; the error count stays in memory only.
 */
using System;
using System.IO;

namespace item.ControllerCore
{
    public class ILMUStatusEventArgs : ICloneable
    {
        /// <summary>
        /// Every accessor, Clone, Serialize and Deserialize take this one lock. Monitor locks are
        /// re-entrant, so Clone, Serialize and Deserialize can call the locking properties while
        /// they already hold it.
        /// </summary>
        private object DataLocker = new object();

        private int _ErrorCount;
        private BetriebsArt _BetriebsArt;

        private StatusWord _StatusWord;
        private IdentMOKStatus _IdentMOKStatus;
        private IdentMOKError _IdentMOKError;
        private MovementStatus _MovementStatus;
        private MovementMode _MovementMode;

        private double _CurrentPosition;
        private double _MinPosition;
        private double _MaxPosition;

        /// <summary>
        /// Each of the four flag properties masks the current status word with one StatusWord bit
        /// and reports true when that bit is set; the flags change only when StatusWord changes.
        /// </summary>
        public Boolean IlmuPowerEnabled
        {
            get
            {
                lock (DataLocker)
                {
                    // For example, if the status word holds Betriebsbereit together with other
                    // bits, the AND leaves only Betriebsbereit and the result is true; with that
                    // bit clear the AND is 0 and the result false.
                    return (_StatusWord & StatusWord.Betriebsbereit) != 0;
                }
            }
            private set { }
        }

        public Boolean IlmuControllerEnabled
        {
            get
            {
                lock (DataLocker)
                {
                    return (_StatusWord & StatusWord.Reglerfreigabe) != 0;
                }
            }
            private set { }
        }

        public Boolean IlmuReferenced
        {
            get
            {
                lock (DataLocker)
                {
                    return (_StatusWord & StatusWord.ReferenceIsValid) != 0;
                }
            }
            private set { }
        }

        public Boolean IlmuInPosition
        {
            get
            {
                lock (DataLocker)
                {
                    return (_StatusWord & StatusWord.IstPositionErreicht) != 0;
                }
            }
            private set { }
        }

        /// <summary>
        /// Clone copies this count, but Serialize and Deserialize skip it, so reading from a stream
        /// leaves the count as it was.
        /// </summary>
        public Int32 IlmuErrorCount
        {
            get
            {
                lock (DataLocker)
                {
                    return _ErrorCount;
                }
            }
            set
            {
                lock (DataLocker)
                {
                    _ErrorCount = value;
                }
            }
        }

        /// <summary>
        /// Setting this changes all four derived flags at once, since they read their bits from
        /// this field.
        /// </summary>
        public StatusWord StatusWord { get
            {
                lock (DataLocker)
                {
                    return _StatusWord;
                }
            } set
            {
                lock (DataLocker)
                {
                    _StatusWord = value;
                }
            } }
        public BetriebsArt BetriebsArt
        {
            get
            {
                lock (DataLocker)
                {
                    return _BetriebsArt;
                }
            }
            set
            {
                lock (DataLocker)
                {
                    _BetriebsArt = value;
                }
            }
        }
        public IdentMOKStatus IdentMOKStatus
        {
            get
            {
                lock (DataLocker)
                {
                    return _IdentMOKStatus;
                }
            }
            set
            {
                lock (DataLocker)
                {
                    _IdentMOKStatus = value;
                }
            }
        }
        public IdentMOKError IdentMOKError
        {
            get
            {
                lock (DataLocker)
                {
                    return _IdentMOKError;
                }
            }
            set
            {
                lock (DataLocker)
                {
                    _IdentMOKError = value;
                }
            }
        }
        public MovementStatus MovementStatus
        {
            get
            {
                lock (DataLocker)
                {
                    return _MovementStatus;
                }
            }
            set
            {
                lock (DataLocker)
                {
                    _MovementStatus = value;
                }
            }
        }
        public MovementMode MovementMode
        {
            get
            {
                lock (DataLocker)
                {
                    return _MovementMode;
                }
            }
            set
            {
                lock (DataLocker)
                {
                    _MovementMode = value;
                }
            }
        }
        public double CurrentPosition
        {
            get
            {
                lock (DataLocker)
                {
                    return _CurrentPosition;
                }
            }
            set
            {
                lock (DataLocker)
                {
                    _CurrentPosition = value;
                }
            }
        }
        public double MinPosition
        {
            get
            {
                lock (DataLocker)
                {
                    return _MinPosition;
                }
            }
            set
            {
                lock (DataLocker)
                {
                    _MinPosition = value;
                }
            }
        }
        public double MaxPosition
        {
            get
            {
                lock (DataLocker)
                {
                    return _MaxPosition;
                }
            }
            set
            {
                lock (DataLocker)
                {
                    _MaxPosition = value;
                }
            }
        }

        /// <summary>
        /// Returns a new instance with its own lock. The copy is taken while this instance's lock
        /// is held, so a concurrent setter cannot change a field partway through and the clone
        /// reflects one consistent moment.
        /// </summary>
        public Object Clone()
        {
            ILMUStatusEventArgs Result;

            lock (DataLocker)
            {
                Result = new ILMUStatusEventArgs();

                // Values are read through the getters, which take the same lock again, and written
                // straight into the new object's fields, which no other thread can reach yet.
                Result._ErrorCount                    = IlmuErrorCount;
                Result._StatusWord                    = StatusWord;
                Result._BetriebsArt                   = BetriebsArt;
                Result._IdentMOKStatus                = IdentMOKStatus;
                Result._IdentMOKError                 = IdentMOKError;
                Result._MovementStatus                = MovementStatus;
                Result._MovementMode                  = MovementMode;
                Result._CurrentPosition               = CurrentPosition;
                Result._MinPosition                   = MinPosition;
                Result._MaxPosition                   = MaxPosition;
            }
            return Result;
        }

        /// <summary>
        /// Writes 48 bytes: six enums as 4-byte Int32 values, then three 8-byte doubles.
        /// Deserialize must read them back in exactly this order and with these sizes.
        /// </summary>
        public void Serialize(BinaryWriter binWriter)
        {
            lock (DataLocker)
            {
                binWriter.Write((Int32)StatusWord);
                binWriter.Write((Int32)BetriebsArt);
                binWriter.Write((Int32)IdentMOKStatus);
                binWriter.Write((Int32)IdentMOKError);
                binWriter.Write((Int32)MovementStatus);
                binWriter.Write((Int32)MovementMode);
                binWriter.Write(CurrentPosition);
                binWriter.Write(MinPosition);
                binWriter.Write(MaxPosition);
            }
        }
        /// <summary>
        /// Reads the layout written by Serialize. Because the lock is held for all nine reads,
        /// Clone or Serialize on another thread sees either none or all of the new values. If the
        /// stream ends early, BinaryReader throws EndOfStreamException and the fields already read
        /// stay overwritten. The casts accept any integer, including one that names no enum member.
        /// </summary>
        public void Deserialize(BinaryReader binReader)
        {
            lock (DataLocker)
            {
                StatusWord          = (StatusWord)          binReader.ReadInt32();
                BetriebsArt         = (BetriebsArt)         binReader.ReadInt32();
                IdentMOKStatus      = (IdentMOKStatus)      binReader.ReadInt32();
                IdentMOKError       = (IdentMOKError)       binReader.ReadInt32();
                MovementStatus      = (MovementStatus)      binReader.ReadInt32();
                MovementMode        = (MovementMode)        binReader.ReadInt32();
                CurrentPosition     =                       binReader.ReadDouble();
                MinPosition         =                       binReader.ReadDouble();
                MaxPosition         =                       binReader.ReadDouble();
             }
        }
    }
}
