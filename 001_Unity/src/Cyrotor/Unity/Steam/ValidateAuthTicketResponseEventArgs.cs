/*
 * Carries the ValidateAuthTicketResponse message to subscribers of the auth-ticket validation
 * event.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
    public class ValidateAuthTicketResponseEventArgs : EventArgs
    {
        public ValidateAuthTicketResponseEventArgs(ValidateAuthTicketResponse message)
        {
            this.Message = message;
        }

        public ValidateAuthTicketResponse Message { get; private set; }
    }
}
