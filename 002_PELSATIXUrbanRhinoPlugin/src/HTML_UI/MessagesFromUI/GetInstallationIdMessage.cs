/*
 * Asks an installation-id provider to get or create the id, using the provider's default directory
 * unless another provider is injected. Any warning the provider reports is echoed to the Rhino
 * command line, then the id is wrapped for the UI.
 */
using PELSATIX.Urban.RhinoPlugin.HTML_UI.MessageToUI;

namespace PELSATIX.Urban.RhinoPlugin.HTML_UI.MessagesFromUI;

/// <summary>
/// Returns the local device installation id.
/// </summary>
public class GetInstallationIdMessage : IMessageFromUI<InstallationIdMessage>
{
    private readonly InstallationIdProvider _provider;

    public GetInstallationIdMessage() : this(new InstallationIdProvider(InstallationIdProvider.DefaultDirectoryPath))
    { }

    /// <summary>
    /// Lets a provider bound to a different directory be supplied instead of the default.
    /// </summary>
    internal GetInstallationIdMessage(InstallationIdProvider provider) { _provider = provider; }

    public TypeOfMessage MessageType => TypeOfMessage.GetInstallationId;

    public InstallationIdMessage HandleMessage()
    {
        // A warning does not stop the id from being returned.
        var installationId = _provider.GetOrCreate(out var warning);
        if (warning != string.Empty)
        {
            Rhino.RhinoApp.WriteLine($"PELSATIX Urban UI: {warning}");
        }

        return new InstallationIdMessage(installationId);
    }
}
