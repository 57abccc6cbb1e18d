/// <summary>
/// Carries a login payload string tagged as JSON, JWT or invalid. IsValid needs a non-Invalid type
/// and a non-empty value.
/// </summary>
public enum QrLoginPayloadType
{
    Invalid,
    Json,
    Jwt
}

public struct QrLoginPayload
{
    public QrLoginPayloadType Type;
    public string Value;

    public QrLoginPayload(QrLoginPayloadType type, string value)
    {
        Type = type;
        Value = value;
    }

    public bool IsValid
    {
        get { return Type != QrLoginPayloadType.Invalid && !string.IsNullOrEmpty(Value); }
    }
}
