// Stand-in for a mail service: an IEmailSender that sends nothing and writes each message (to,
// subject, body) to standard output.
using Microsoft.AspNetCore.Identity.UI.Services;

namespace MicroPlumberd.Services.Identity.Stubs;

public class ConsoleEmailSender : IEmailSender
{
    public Task SendEmailAsync(string email, string subject, string htmlMessage)
    {
        Console.WriteLine($"To: {email}\nSubject: {subject}\n{htmlMessage}\n");
        return Task.CompletedTask;
    }
}
