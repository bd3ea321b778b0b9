/*
 * Chainable setters store callbacks for OpenFile or Close in the inherited action map; setting one
 * again replaces the earlier callback.
 */
using System;

public class RecorderMsgRequest : BaseMessageRequest
{
    public RecorderMsgRequest(string text, MessageType type = MessageType.Info) : base(text, type) { }

    public RecorderMsgRequest OpenInFinder(Action onOpenInFinder)
    {
        _actions[MessageResult.OpenFile] = onOpenInFinder;
        return this;
    }

    public RecorderMsgRequest Close(Action onClose)
    {
        _actions[MessageResult.Close] = onClose;
        return this;
    }
}
