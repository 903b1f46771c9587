/*
 * Exception with one fixed message, thrown when an uploaded file name fails the filename check.
 */
using System;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers
{
    public class ControlCharsInFileNameException : Exception
    {
        public ControlCharsInFileNameException():base("Invalid characters found in the filename")
        {}
    }
}
