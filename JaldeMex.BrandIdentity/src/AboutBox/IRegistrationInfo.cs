/*
 * Declares a registration prompt's title, message and register-now text, plus the register
 * command.
 */
using JaldeMex.BrandIdentity.Common.Commands;

namespace JaldeMex.BrandIdentity.AboutBox
{
    public interface IRegistrationInfo
    {
        string Title { get; set; }

        string Message { get; set; }

        string RegisterNow { get; set; }

        RelayCommand Register { get; set; }
    }
}
