namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

/// <summary>One record to put in a zone or to take out of it.</summary>
/// <param name="Remove">True to take the record out, false to put it in.</param>
/// <param name="Record">The record.</param>
public sealed record RegRuZoneChange(bool Remove, RegRuZoneRecord Record);
