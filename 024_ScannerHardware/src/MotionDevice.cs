/*
 * Provides two interchangeable IMotionTimer implementations and a text mapping for PMDresult
 * status codes. MotionTimer measures one interval with a Stopwatch, but ElapsedMs only changes
 * when Stop runs, so callers must call Start and then Stop before reading it. NullTimer satisfies
 * the same interface with methods that do nothing and always reports zero. PublicName is an
 * extension method on PMDresult that returns, for each listed status, whatever cb returns for a
 * constant specific to that status. Any other value falls back to the enum's own text joined with
 * one more cb result.
 */
namespace Scanner.Hardware {
    using System.Runtime.Remoting;
    using System.Diagnostics;

    using static global::c;

    internal class MotionTimer : IMotionTimer {
        /// <summary>
        /// Last completed interval in milliseconds. It stays 0 until the first Stop, and later
        /// Start calls leave it unchanged until the next Stop.
        /// </summary>
        private double m_elapsedMs;
        /// <summary>
        /// Created once per instance and reused for every measurement; Start resets it, so
        /// successive intervals never add up.
        /// </summary>
        private Stopwatch m_watch = new Stopwatch();

        public MotionTimer() {
        }

        /// <summary>
        /// Returns the cached value, not the live stopwatch. Reading while timing is in progress
        /// gives the previous interval, or 0 if none has finished yet.
        /// </summary>
        public double ElapsedMs {
            get { return m_elapsedMs; }
        }

        /// <summary>
        /// Reset must come before Start, because Start alone resumes from the stopwatch's existing
        /// total. For example, a 40 ms run followed by a 25 ms run would report 65 ms instead of 25
        /// ms.
        /// </summary>
        public void Start() {
            m_watch.Reset();
            m_watch.Start();
        }

        /// <summary>
        /// The watch is stopped before Elapsed is read, so the stored value is the final interval
        /// rather than a still-growing one. Stop on a fresh instance records 0, and a second Stop
        /// in a row records the same value again.
        /// </summary>
        public void Stop() {
            m_watch.Stop();
            m_elapsedMs = m_watch.Elapsed.TotalMilliseconds;
        }
    }

    /// <summary>
    /// Does no timing at all: Start and Stop have empty bodies and ElapsedMs is always 0. Callers
    /// can therefore keep the same Start/Stop/ElapsedMs sequence when nothing needs measuring.
    /// </summary>
    internal class NullTimer : IMotionTimer {
        public double ElapsedMs {
            get { return 0; }
        }

        public void Start() {
        }

        public void Stop() {
        }
    }

    public static class PMDEnumUtils {
        /// <summary>
        /// Each case returns at once, so control reaches the statement after the switch only for a
        /// status with no case. That includes any integer cast to PMDresult that matches no named
        /// member.
        /// </summary>
        public static string PublicName(this PMDresult status) {
            switch (status) {
                case PMDresult.NOERROR:                              return cb(-524029460);
                case PMDresult.ERR_Version:                          return cb(-524029865);
                case PMDresult.ERR_Cancelled:                        return cb(-524027997);
                case PMDresult.ERR_CommunicationsError:              return cb(-524028018);
                case PMDresult.ERR_InsufficientDataReceived:         return cb(-524027923);
                case PMDresult.ERR_UnexpectedDataReceived:           return cb(-524027962);
                case PMDresult.ERR_NotSupported:                     return cb(-524028085);
                case PMDresult.ERR_Memory:                           return cb(-524028127);
                case PMDresult.ERR_Timeout:                          return cb(-524028146);
                case PMDresult.ERR_Checksum:                         return cb(-524028134);
                case PMDresult.ERR_CommandError:                     return cb(-524028059);
                case PMDresult.ERR_Reset:                            return cb(-524029446);
                case PMDresult.ERR_InvalidInstruction:               return cb(-524029493);
                case PMDresult.ERR_InvalidOperation:                 return cb(-524028079);
                case PMDresult.ERR_InvalidAxis:                      return cb(-524029650);
                case PMDresult.ERR_InvalidParameter:                 return cb(-524029640);
                case PMDresult.ERR_InvalidInterface:                 return cb(-524028237);
                case PMDresult.ERR_InvalidPort:                      return cb(-524028267);
                case PMDresult.ERR_InvalidBaud:                      return cb(-524028164);
                case PMDresult.ERR_InvalidHandle:                    return cb(-524028221);
                case PMDresult.ERR_ParameterOutOfRange:              return cb(-524028376);
                case PMDresult.ERR_ParameterAlignment:               return cb(-524028411);
                case PMDresult.ERR_TraceRunning:                     return cb(-524029667);
                case PMDresult.ERR_BlockOutOfBounds:                 return cb(-524029594);
                case PMDresult.ERR_TraceBufferZero:                  return cb(-524029623);
                case PMDresult.ERR_BadSerialChecksum:                return cb(-524029778);
                case PMDresult.ERR_InvalidNegativeValue:             return cb(-524029775);
                case PMDresult.ERR_InvalidParameterChange:           return cb(-524029808);
                case PMDresult.ERR_LimitEventPending:                return cb(-524029747);
                case PMDresult.ERR_InvalidMoveIntoLimit:             return cb(-524029905);
                case PMDresult.ERR_InvalidOperatingModeRestore:      return cb(-524029939);
                case PMDresult.ERR_InvalidOperatingModeForCommand:   return cb(-524029852);
                case PMDresult.ERR_RP_Reset:                         return cb(-524028573);
                case PMDresult.ERR_RP_InvalidVersion:                return cb(-524028594);
                case PMDresult.ERR_RP_InvalidResource:               return cb(-524028753);
                case PMDresult.ERR_RP_InvalidAddress:                return cb(-524028785);
                case PMDresult.ERR_RP_InvalidAction:                 return cb(-524028784);
                case PMDresult.ERR_RP_InvalidSubAction:              return cb(-524028686);
                case PMDresult.ERR_RP_InvalidCommand:                return cb(-524028720);
                case PMDresult.ERR_RP_InvalidParameter:              return cb(-524028879);
                case PMDresult.ERR_RP_InvalidPacket:                 return cb(-524028912);
                case PMDresult.ERR_RP_OutOfHandles:                  return cb(-524028814);
                case PMDresult.ERR_RP_Checksum:                      return cb(-524028844);
                case PMDresult.ERR_NotConnected:                     return cb(-524028315);
                case PMDresult.ERR_NotResponding:                    return cb(-524028341);
                case PMDresult.ERR_PortRead:                         return cb(-524028336);
                case PMDresult.ERR_PortWrite:                        return cb(-524028486);
                case PMDresult.ERR_OpeningPort:                      return cb(-524028541);
                case PMDresult.ERR_ConfiguringPort:                  return cb(-524028438);
                case PMDresult.ERR_InterfaceNotInitialized:          return cb(-524028467);
                case PMDresult.ERR_Driver:                           return cb(-524028633);
                case PMDresult.ERR_AddressInUse:                     return cb(-524028620);
                case PMDresult.ERR_IPRouting:                        return cb(-524028647);
                case PMDresult.ERR_UC_Signature:                     return cb(-524026948);
                case PMDresult.ERR_UC_Version:                       return cb(-524027005);
                case PMDresult.ERR_UC_FileSize:                      return cb(-524026900);
                case PMDresult.ERR_UC_Checksum:                      return cb(-524026893);
                case PMDresult.ERR_UC_WriteError:                    return cb(-524026917);
                case PMDresult.ERR_UC_NotProgrammed:                 return cb(-524027104);
                case PMDresult.ERR_UC_TaskNotCreated:                return cb(-524027134);
                case PMDresult.ERR_UC_TaskAlreadyRunning:            return cb(-524027038);
                case PMDresult.ERR_UC_TaskNotFound:                  return cb(-524027042);
                case PMDresult.ERR_UC_StartupCode:                   return cb(-524027232);
            }

            // Fallback for statuses with no case. ToString yields the member name for a named
            // value and the decimal digits for an unnamed one, and the cb result is appended after
            // it in both cases.
            return status.ToString() + cb(-524027260);
        }

    }

}
