using System.Text;

namespace Renrelia.Hostpanel.Plugins.RegRu.Domain;

public sealed record RegRuConnection(string Username, string Password, string ApiUrl)
{
    // Carries the reseller credentials; keep them out of any log line or exception that prints the record.
    private bool PrintMembers(StringBuilder builder)
    {
        // Both credentials always print as "***"; any member added to the record must be appended
        // here by hand.
        builder.Append("Username = ").Append("***");
        builder.Append(", Password = ").Append("***");
        builder.Append(", ApiUrl = ").Append(ApiUrl);
        return true;
    }
}
