/*
 * Exposes the event status register and its enable mask to the *ESR and *ESE handlers, one session
 * at a time. Each call forwards to the register given at construction.
 */
namespace Agilent.Cdf.Api.UI.Scpi.Commands
{
    using Agilent.Cdf.Api.UI.Scpi;

    internal class GpibStatusRegisterCommands
    {
        private ScpiStatusRegister m_statusRegister;

        internal GpibStatusRegisterCommands(ScpiStatusRegister statusRegister)
        {
            m_statusRegister = statusRegister;
        }

        internal short GetEventStatus(SessionId sessionId)
        {
            return this.m_statusRegister.GetEventStatus(sessionId);
        }

        internal void SetEventEnable(int valueToWrite, SessionId sessionId)
        {
            // Masking for bit 15
            if (valueToWrite >= 32767)
            {
                // Clears bit 15 so the cast to short stays non-negative; for example, 40000
                // becomes 7232.
                valueToWrite &= 32767;
            }
            this.m_statusRegister.SetEventEnable((short)valueToWrite, sessionId);
        }

        internal short GetEventEnable(SessionId sessionId)
        {
            return this.m_statusRegister.GetEventEnable(sessionId);
        }
    }
}
