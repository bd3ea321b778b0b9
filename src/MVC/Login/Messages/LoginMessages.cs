/*
 * Launch-flow messages for Dispatcher.Default; only SubmitLoginMsg carries data, the typed e-mail
 * and password.
 */
namespace MVC.Login.Messages
{
    public class RetryMsg { }

    public class ContinueAnywayMsg { }

    public class StartOverMsg { }

    public class PaymentDoneMsg { }

    public class SubmitLoginMsg
    {
        public string Email;
        public string Password;
    }
}
