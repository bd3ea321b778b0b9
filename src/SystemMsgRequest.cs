/*
 * Chainable builder for system messages: each method stores one callback under its MessageResult
 * key in the inherited _actions and returns the same request. MessageBoxService.Show turns those
 * keys into ButtonResults, which decide the buttons that SystemBoxView reveals.
 */
using System;

public class SystemMsgRequest : BaseMessageRequest
{
    public SystemMsgRequest(string text, MessageType type) : base(text, type){}

    /// <summary>
    /// Calling a setter again for the same result replaces the earlier callback, and a result
    /// becomes a button only once it is set here.
    /// </summary>
    public SystemMsgRequest Yes(Action yes)
    {
        _actions[MessageResult.Yes] = yes;
        return this;
    }
    
    public SystemMsgRequest No(Action no)
    {
        _actions[MessageResult.No] = no;
        return this;
    }
    
    public SystemMsgRequest Cancel(Action cancel)
    {
        _actions[MessageResult.Cancel] = cancel;
        return this;
    }

    public SystemMsgRequest Ok(Action ok)
    {
        _actions[MessageResult.Ok] = ok;
        return this;
    }
    
    public SystemMsgRequest Close(Action close)
    {
        _actions[MessageResult.Close] = close;
        return this;
    }

    public SystemMsgRequest Continue(Action continueAction)
    {
        _actions[MessageResult.Continue] = continueAction;
        return this;
    }
    
    public SystemMsgRequest ContinueAnyway(Action continueAction)
    {
        _actions[MessageResult.ContinueAnyway] = continueAction;
        return this;
    }
    
    public SystemMsgRequest Exit(Action exit)
    {
        _actions[MessageResult.Exit] = exit;
        return this;
    }

    public SystemMsgRequest Retry(Action retry)
    {
        _actions[MessageResult.Retry] = retry;
        return this;
    }

    public SystemMsgRequest Download(Action download)
    {
        _actions[MessageResult.Download] = download;
        return this;
    }
}
