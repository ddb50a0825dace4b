using System;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RegRu.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.RegRu.Domain;
using Renrelia.Hostpanel.Plugins.RegRu.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.RegRu.Application;

/// <summary>
/// Runs a call to REG.RU and turns the ways it falls short into the answers and refusals the panel
/// reads - sitting between the operations and <see cref="IRegRuApi"/> so the call itself stays one
/// question and one answer.
/// </summary>
internal sealed class RegRuCallRunner
{
    private readonly IRegRuApi _api;
    private readonly ILogger _logger;

    /// <summary>
    /// Initialises the class.
    /// </summary>
    /// <param name="api">The REG.RU client.</param>
    /// <param name="logger">The logging surface.</param>
    public RegRuCallRunner(IRegRuApi api, ILogger logger)
    {
        _api = api;
        _logger = logger;
    }

    /// <summary>
    /// Opens the account of <paramref name="registrar"/> and runs the work against it, turning a
    /// refused one into the refusal the panel reads.
    /// </summary>
    /// <typeparam name="TResult">The result the work gives.</typeparam>
    /// <param name="registrar">The REG.RU registrar.</param>
    /// <param name="work">The work, one REG.RU function along.</param>
    /// <param name="refuse">The refusal the work assembles for its reason.</param>
    /// <returns>The completion of the call.</returns>
    public async Task<TResult> RunAsync<TResult>(
        RegistrarConnection registrar,
        Func<RegRuConnection, Task<TResult>> work,
        Func<RegistrarRefusalReason, TResult> refuse)
    {
        // No connection means the settings give no account, so the call is refused before anything
        // is sent.
        RegRuConnection? connection = Connect(registrar);
        if (connection is null)
        {
            _logger.LogWarning("The REG.RU account is not configured; nothing was sent.");
            return refuse(RegistrarRefusalReason.Refused);
        }

        try
        {
            // The work is awaited inside the try so that a rejection thrown by the asynchronous
            // work is caught here. Returning the task without awaiting it would let that rejection
            // escape to the caller.
            return await work(connection);
        }
        catch (RegRuUnexpectedReplyException ex) when (ex.Kind is
            RegRuUnexpectedKind.AccessRefused or RegRuUnexpectedKind.AddressNotAllowed or
            RegRuUnexpectedKind.NotPermitted)
        {
            // Only the access, address and permission kinds become a refusal. Other reply kinds,
            // and REG.RU being unavailable, go on to the caller as exceptions.
            _logger.LogWarning("REG.RU refused the account or its address ({Kind}).", ex.Kind);
            return refuse(RegistrarRefusalReason.Refused);
        }
    }

    /// <summary>
    /// Cuts the domain name <paramref name="domainName"/> from the text the panel hands over, opens
    /// the account of <paramref name="registrar"/> and runs the work against it - giving the name
    /// along - turning a text that is no name into the not-found answer, and a refused account into
    /// the refusal the panel reads.
    /// </summary>
    /// <typeparam name="TResult">The result the work gives.</typeparam>
    /// <param name="registrar">The REG.RU registrar.</param>
    /// <param name="domainName">The text the panel hands over, the second-level name and the zone.</param>
    /// <param name="work">The work, one REG.RU function along, and the name it works on.</param>
    /// <param name="refuse">The refusal the work assembles for its reason.</param>
    /// <param name="notFound">The answer a text that is no domain name reads as.</param>
    /// <returns>The completion of the call.</returns>
    public Task<TResult> RunOnDomainAsync<TResult>(
        RegistrarConnection registrar,
        string domainName,
        Func<RegRuConnection, RegRuDomainName, Task<TResult>> work,
        Func<RegistrarRefusalReason, TResult> refuse,
        Func<TResult> notFound)
    {
        // The name is read before the account is opened, so text that is no domain name answers
        // not-found without sending anything. It answers not-found even when no account is
        // configured.
        RegRuDomainName? name = RegRuDomainName.Parse(domainName);
        if (name is null)
        {
            return Task.FromResult(notFound());
        }

        return RunAsync(registrar, connection => work(connection, name), refuse);
    }

    /// <summary>
    /// Asks REG.RU whether the account answers and names how the check went:
    /// <see cref="RegRuConnectionState.NotConfigured"/> where the settings hold no account,
    /// <see cref="RegRuConnectionState.CredentialRefused"/> where the login or the password is rejected,
    /// <see cref="RegRuConnectionState.AddressNotAllowed"/> where the address of this server is refused,
    /// <see cref="RegRuConnectionState.AccountNotPermitted"/> where the account may not use the API,
    /// and <see cref="RegRuConnectionState.Unreachable"/> where nothing answers or the reply is not read.
    /// </summary>
    /// <param name="registrar">The REG.RU registrar whose connection is tested.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The completion of the check, with the state it ended in.</returns>
    public async Task<RegRuConnectionState> CheckAsync(
        RegistrarConnection registrar,
        CancellationToken ct)
    {
        RegRuConnection? connection = Connect(registrar);
        if (connection is null)
        {
            return RegRuConnectionState.NotConfigured;
        }

        try
        {
            // Any answer that does not throw counts as connected; the content of the reply is not
            // looked at.
            await _api.CheckAccountAsync(connection, ct);
            return RegRuConnectionState.Connected;
        }
        catch (RegRuUnexpectedReplyException ex) when (ex.Kind == RegRuUnexpectedKind.AccessRefused)
        {
            _logger.LogWarning("REG.RU rejected the login or the password in the connection test.");
            return RegRuConnectionState.CredentialRefused;
        }
        catch (RegRuUnexpectedReplyException ex) when (ex.Kind == RegRuUnexpectedKind.AddressNotAllowed)
        {
            _logger.LogWarning("REG.RU rejected the address of the server in the connection test.");
            return RegRuConnectionState.AddressNotAllowed;
        }
        catch (RegRuUnexpectedReplyException ex) when (ex.Kind == RegRuUnexpectedKind.NotPermitted)
        {
            _logger.LogWarning("REG.RU does not let the account use the API in the connection test.");
            return RegRuConnectionState.AccountNotPermitted;
        }
        catch (Exception ex) when (ex is RegRuUnavailableException or RegRuUnexpectedReplyException)
        {
            // This clause must stay after the three above. Its filter also matches their kinds, so
            // moving it earlier would report rejections as unreachable. Only the exception type is
            // logged. Cancellation and other exceptions are not caught here.
            _logger.LogWarning("The REG.RU connection test failed ({ErrorType}).", ex.GetType().Name);
            return RegRuConnectionState.Unreachable;
        }
    }

    /// <summary>
    /// Reports the outcome of the check as the connection test the panel reads.
    /// </summary>
    /// <param name="registrar">The REG.RU registrar whose connection is tested.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The connected mark where the question was answered, the unauthenticated mark where no
    /// account is configured, the access refusal where REG.RU rejected the login, the password, this
    /// server's address or the account's use of the API, and the unreachable mark where nothing
    /// answered.</returns>
    public async Task<PanelConnectionTestResult> TestConnectionAsync(
        RegistrarConnection registrar,
        CancellationToken ct)
    {
        RegRuConnectionState state = await CheckAsync(registrar, ct);
        // The three rejection states all map to the same access refusal. Any state not listed
        // throws, so each new state has to be mapped here.
        return state switch
        {
            RegRuConnectionState.Connected => PanelConnectionTestResult.Connected(),
            RegRuConnectionState.NotConfigured => PanelConnectionTestResult.Failed(
                PanelConnectionOutcome.Unauthenticated),
            RegRuConnectionState.CredentialRefused or
                RegRuConnectionState.AddressNotAllowed or
                RegRuConnectionState.AccountNotPermitted =>
                PanelConnectionTestResult.Failed(PanelConnectionOutcome.AccessDenied),
            RegRuConnectionState.Unreachable => PanelConnectionTestResult.Failed(
                PanelConnectionOutcome.Unreachable),
            _ => throw new ArgumentOutOfRangeException(nameof(state), state, "The state is not known."),
        };
    }

    private static RegRuConnection? Connect(RegistrarConnection registrar) =>
        RegRuConnectionFactory.Create(registrar.AccountName, registrar.ApiKey, registrar.ApiUrl);
}
