using System;
using System.Collections.Generic;

public enum MessageResult
{
    Yes,
    No,
    Ok,
    Cancel,
    Close,
    Continue,
    ContinueAnyway,
    Exit,
    Retry,
    Download,
    OpenFile
}

public enum MessageType
{
    Info,
    Warning,
    Error,
    FatalError
}

public interface IMessageBoxView
{
    void Show(BaseMessageRequest request);
}

/// <summary>
/// A message with its type and the action stored for each result; the registered results become the box's buttons.
/// </summary>
public abstract class BaseMessageRequest
{
    protected readonly Dictionary<MessageResult, Action> _actions = new();

    protected BaseMessageRequest(string text, MessageType type)
    {
        Text = text;
        Type = type;
    }

    public string Text { get; }
    public MessageType Type { get; }
    public List<MessageResult> ButtonResults { get; } = new();

    public Dictionary<MessageResult, Action> GetActions() => _actions;

    public void ExecuteResult(MessageResult result)
    {
        if (_actions.TryGetValue(result, out var action))
            action?.Invoke();
    }
}
