/*
 * Defines the debug element types that the daemon sends as JSON: text, button and toggle, each
 * carrying a Type string. DebugDaemonElementConverter reads that string to choose which subclass
 * to create when deserializing. Delegates are kept in private fields, so only the public
 * descriptive data is serialized.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class DebugDaemonElement
{
}

public class DebugDaemonElementText : DebugDaemonElement
{
    /// <summary>
    /// This value is what DebugDaemonElementConverter switches on to pick the subclass when
    /// reading.
    /// </summary>
    public string Type = "text";

    public string[] Values;

    /// <summary>
    /// The parameterless constructors let the converter create an empty instance before Populate
    /// fills it.
    /// </summary>
    public DebugDaemonElementText()
    {

    }

    public DebugDaemonElementText(object[] _values)
    {
        // Turns each value into a string, writing null values as the text "null".
        Values = _values.Select((object value)=>{ return value != null ?  value.ToString() : "null"; }).ToArray();
    }
}

public class DebugDaemonButtonArg
{
    public string Name;

    public string DefaultValue;

    public DebugDaemonButtonArg(string name, string defaultValue = "")
    {
        Name = name;
        DefaultValue = defaultValue;
    }
}

public class DebugDaemonElementButton : DebugDaemonElement
{
    public string Type = "button";

    public DebugDaemonButtonArg[] ArgDescriptions;

    /// <summary>
    /// Kept private so Json.NET does not serialize it; a deserialized button has no callback.
    /// </summary>
    private Action<string[]> callback;

    public DebugDaemonElementButton()
    {
    }

    public DebugDaemonElementButton(Action<string[]> callback, DebugDaemonButtonArg[] argDescriptions)
    {
        this.callback = callback;
        ArgDescriptions = argDescriptions;
    }

    public void Invoke(string[] args)
    {
        callback(args);
    }
}

public class DebugDaemonElementToggle : DebugDaemonElement
{
    public string Type = "toggle";

    public bool CurrentValue;
    private Func<bool> valueGetter;
    private Action<bool> valueSetter;

    public DebugDaemonElementToggle()
    {
    }

    public DebugDaemonElementToggle(Func<bool> valueGetter, Action<bool> valueSetter)
    {
        this.valueSetter = valueSetter;
        this.valueGetter = valueGetter;

        // Caches the getter's value at construction; it is refreshed only by OnValueChanged.
        CurrentValue = valueGetter();
    }

    public bool GetCurrentValue()
    {
        return valueGetter();
    }

    public void OnValueChanged(bool value)
    {
        valueSetter(value);
        CurrentValue = value;
    }
}

public class DebugDaemonInvokeActionParams
{
    public string Id;

    public string[] Args;

    public DebugDaemonInvokeActionParams(string _id, string[] _args)
    {
        Id = _id;
        Args = _args;
    }
}

public class DebugDaemonElementConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return typeof(DebugDaemonElement).IsAssignableFrom(objectType);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {

        // Load JObject from stream
        JObject jObject = JObject.Load(reader);

        DebugDaemonElement target = null;

        // Selects the concrete type from the "Type" property; the strings must match the Type
        // fields above.
        switch (jObject["Type"].Value<string>())
        {
            case "text":
                target = new DebugDaemonElementText();
                break;

            case "button":
                target = new DebugDaemonElementButton();
                break;

            case "toggle":
                target = new DebugDaemonElementToggle();
                break;
        }

        // Populate the object properties
        serializer.Populate(jObject.CreateReader(), target);



        return target;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // Writing is not supported through this converter.
        throw new NotSupportedException();
    }
}
