/*
 * Routes message requests to views registered per request type, through a lazily created
 * singleton. Show rebuilds the request's ButtonResults from its action keys, falls back to Ok when
 * there are none, then hands the request to its view.
 */
using System;
using System.Collections.Generic;

public class MessageBoxService
{
    private static MessageBoxService _instance;
    public static MessageBoxService Instance => _instance ??= new MessageBoxService();
    private Dictionary<Type, IMessageBoxView> _views = new();

    private MessageBoxService() { }
    
    public void RegisterView<TRequest>(IMessageBoxView view) where TRequest : BaseMessageRequest
    {
        _views[typeof(TRequest)] = view;
    }

    public void Show(BaseMessageRequest request)
    {
        var actions = request.GetActions();
        request.ButtonResults.Clear();
        foreach (var result in actions.Keys)
        {
            request.ButtonResults.Add(result);
        }

        if(request.ButtonResults.Count == 0)
            request.ButtonResults.Add(MessageResult.Ok);
        
        var type = request.GetType();
        // The lookup uses the exact runtime type, so a subclass needs its own registration.
        if (_views.TryGetValue(type, out var view))
        {
            view.Show(request);
        }
        else
        {
            UnityEngine.Debug.LogError($"No view registered for {type.Name}");
        }
    }
}
