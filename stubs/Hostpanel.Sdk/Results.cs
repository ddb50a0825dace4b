// Stands in for the Hostpanel SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins.Results;

/// <summary>Which answer a job gave.</summary>
public enum ResultKind
{
    /// <summary>The job was done now.</summary>
    Done,
    /// <summary>The job had been done before.</summary>
    AlreadyDone,
    /// <summary>The job's object was not found.</summary>
    NotFound,
    /// <summary>The plug-in does not offer the job.</summary>
    NotSupported,
    /// <summary>The job was refused for a reason.</summary>
    Refused,
}

/// <summary>The answer of a job that gives a value.</summary>
public sealed record ValueResult<TValue, TReason>
    where TReason : struct, Enum
{
    private ValueResult(ResultKind kind, TValue? value, TReason? reason)
    {
        Kind = kind;
        Value = value;
        Reason = reason;
    }

    /// <summary>Which answer this is.</summary>
    public ResultKind Kind { get; }

    /// <summary>The value, for Done and AlreadyDone.</summary>
    public TValue? Value { get; }

    /// <summary>The reason, for Refused.</summary>
    public TReason? Reason { get; }

    /// <summary>Done now, with its value.</summary>
    public static ValueResult<TValue, TReason> Done(TValue value) => new(ResultKind.Done, value, null);

    /// <summary>Done before, with its value.</summary>
    public static ValueResult<TValue, TReason> AlreadyDone(TValue value) => new(ResultKind.AlreadyDone, value, null);

    /// <summary>Its object was not found.</summary>
    public static ValueResult<TValue, TReason> NotFound() => new(ResultKind.NotFound, default, null);

    /// <summary>The job is not offered.</summary>
    public static ValueResult<TValue, TReason> NotSupported() => new(ResultKind.NotSupported, default, null);

    /// <summary>Refused for <paramref name="reason"/>.</summary>
    public static ValueResult<TValue, TReason> Refused(TReason reason) => new(ResultKind.Refused, default, reason);
}

/// <summary>The answer of a job that gives no value.</summary>
public sealed record OperationResult<TReason>
    where TReason : struct, Enum
{
    private OperationResult(ResultKind kind, TReason? reason)
    {
        Kind = kind;
        Reason = reason;
    }

    /// <summary>Which answer this is.</summary>
    public ResultKind Kind { get; }

    /// <summary>The reason, for Refused.</summary>
    public TReason? Reason { get; }

    /// <summary>Done now.</summary>
    public static OperationResult<TReason> Done() => new(ResultKind.Done, null);

    /// <summary>Done before.</summary>
    public static OperationResult<TReason> AlreadyDone() => new(ResultKind.AlreadyDone, null);

    /// <summary>Its object was not found.</summary>
    public static OperationResult<TReason> NotFound() => new(ResultKind.NotFound, null);

    /// <summary>The job is not offered.</summary>
    public static OperationResult<TReason> NotSupported() => new(ResultKind.NotSupported, null);

    /// <summary>Refused for <paramref name="reason"/>.</summary>
    public static OperationResult<TReason> Refused(TReason reason) => new(ResultKind.Refused, reason);
}
