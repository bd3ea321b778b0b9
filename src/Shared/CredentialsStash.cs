/*
 * A process-wide slot for submitted login data; it stays null until some code assigns it.
 */
using MVC.Login.Messages;

namespace Shared
{
    public static class CredentialsStash
    {
        public static SubmitLoginMsg Credentials;
    }
}
