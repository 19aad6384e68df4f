using System.Threading;

namespace Beacon.Core;

/// <summary>
/// The single place the Twitch connection is held: keeping it renewed, remembering it between
/// launches, and telling the rest of the app whether it still works. Callers ask this service
/// for the token rather than keeping their own copies, so a renewal done for one caller is
/// immediately visible to every other.
///
/// It owns <see cref="ITwitchTokenStore"/> for the same reason: the access token and the
/// refresh token must always be replaced together, so the only way the app touches them is
/// through here.
/// </summary>
public sealed class TwitchAuthenticationService
{
    private readonly ITwitchAuthClient _client;
    private readonly ITwitchTokenStore _store;
    private readonly System.TimeProvider _clock;
    private readonly System.Threading.SemaphoreSlim _gate = new(1, 1);

    private TwitchTokens? _tokens;
    private bool _loaded;
    private System.DateTimeOffset _lastValidatedAt = System.DateTimeOffset.MinValue;

    public TwitchAuthenticationService(ITwitchAuthClient client, ITwitchTokenStore store, System.TimeProvider? clock = null)
    {
        this._client = client;
        this._store = store;
        _clock = clock ?? System.TimeProvider.System;
        Status = TwitchAuthStatus.NotConnected();
    }

    /// <summary>The status last published. Read it to paint late.</summary>
    public TwitchAuthStatus Status { get; private set; }

    public event System.Action<TwitchAuthStatus>? StatusChanged;

    public bool IsConnected => Status.State == TwitchAuthState.Connected;

    /// <summary>
    /// Who the stored connection belongs to, without a network call. Null when there is no
    /// stored connection or it has no account ID.
    /// </summary>
    public string? BroadcasterUserId =>
        string.IsNullOrWhiteSpace(_tokens?.UserId) == false ? _tokens!.UserId : null;

    /// <summary>
    /// Load any saved connection, so the panel knows on launch whether the user is connected.
    /// </summary>
    public async System.Threading.Tasks.Task<TwitchAuthStatus> LoadAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        // Every public method that reads or replaces _tokens takes this gate, so a load, renewal,
        // validation and disconnect never interleave; BeginAsync and CompleteAsync's polling do not take it.
        await _gate.WaitAsync(cancellationToken);
        try
        {
            await EnsureLoadedAsync(cancellationToken);
            return Publish(_tokens is null ? TwitchAuthStatus.NotConnected() : Connected(_tokens));
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Ask Twitch for a connection code. The user types the code at the verification address;
    /// <see cref="CompleteAsync"/> then waits for them to have done so.
    /// </summary>
    public async System.Threading.Tasks.Task<TwitchDeviceAuthorization> BeginAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        var authorization = await _client.StartDeviceAuthorizationAsync(TwitchAuth.CoreScopes, cancellationToken);

        Publish(new TwitchAuthStatus(
            TwitchAuthState.AwaitingAuthorization,
            $"Enter {authorization.UserCode} at {authorization.VerificationUri} to finish connecting Twitch.",
            UserCode: authorization.UserCode,
            VerificationUri: authorization.VerificationUri));

        return authorization;
    }

    /// <summary>
    /// Wait for the user to approve the connection Twitch is showing them, then store it, validate
    /// it, and resolve the account ID. Waits until the code expires or the caller cancels.
    /// </summary>
    public async System.Threading.Tasks.Task<TwitchAuthStatus> CompleteAsync(
        TwitchDeviceAuthorization authorization,
        System.Threading.CancellationToken cancellationToken = default)
    {
        // The interval grows by five seconds on each SlowDown and never shrinks, so one slow-down
        // reply slows every later poll of this code.
        var interval = authorization.PollInterval;

        while (true)
        {
            // Cancellation is checked before the expiry test, so a cancelled wait throws rather
            // than publishing that the code expired.
            cancellationToken.ThrowIfCancellationRequested();

            // Expiry is checked before each poll, so the last request goes out no later than the
            // first poll after ExpiresAt minus one interval.
            if (_clock.GetUtcNow() >= authorization.ExpiresAt)
            {
                return Publish(new TwitchAuthStatus(
                    TwitchAuthState.NotConnected,
                    "That Twitch code expired before it was entered. Start again to get a new one."));
            }

            // AuthorizationPending matches no case, so it falls through to the delay and polls
            // again.
            var poll = await _client.ExchangeDeviceCodeAsync(authorization.DeviceCode, TwitchAuth.CoreScopes, cancellationToken);

            switch (poll.Outcome)
            {
                // A Granted reply without tokens matches no case and is polled again like a
                // pending one.
                case TwitchTokenOutcome.Granted when poll.Tokens is not null:
                    return await AcceptAsync(poll.Tokens, cancellationToken);

                case TwitchTokenOutcome.Declined:
                    return Publish(new TwitchAuthStatus(
                        TwitchAuthState.NotConnected,
                        "Twitch did not complete the connection. Start again to get a new code."));

                case TwitchTokenOutcome.Failed:
                    return Publish(new TwitchAuthStatus(
                        TwitchAuthState.Unavailable,
                        "WelriTia could not reach Twitch. Check your connection and try again."));

                case TwitchTokenOutcome.SlowDown:
                    interval += System.TimeSpan.FromSeconds(5);
                    break;
            }

            await System.Threading.Tasks.Task.Delay(interval, _clock, cancellationToken);
        }
    }

    /// <summary>
    /// The access token to present to Twitch right now, renewing it first if it is about to
    /// expire. Null when there is no connection, when Twitch cannot be reached, or when it can
    /// no longer be renewed — in which case the stored connection has been cleared and the user
    /// must connect Twitch again.
    /// </summary>
    public async System.Threading.Tasks.Task<string?> GetAccessTokenAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            await EnsureLoadedAsync(cancellationToken);
            if (_tokens is null)
            {
                return null;
            }

            // Only the stored expiry decides a renewal here; the token is not checked with Twitch
            // on this path.
            if (_tokens.NeedsRefresh(_clock.GetUtcNow()) == false)
            {
                return _tokens.AccessToken;
            }

            TwitchTokenResult refreshed;
            try
            {
                refreshed = await _client.RefreshAsync(_tokens.RefreshToken, cancellationToken);
            }
            catch (System.Exception error) when (error is not System.OperationCanceledException)
            {
                // A thrown request keeps the stored connection and returns null, so the caller
                // treats it as unusable for now without the user having to connect again.
                return Unreachable("WelriTia could not reach Twitch to renew its connection.");
            }

            // The null check covers a null reply; after it, any outcome other than
            // Granted-with-tokens or Failed, including a Granted reply with no tokens, clears the
            // connection.
            if (refreshed?.Outcome == TwitchTokenOutcome.Granted && refreshed.Tokens is not null)
            {
                // Carry runs before StoreAsync, while _tokens still holds the old identity it
                // copies from.
                await StoreAsync(Carry(refreshed.Tokens), cancellationToken);
                return _tokens.AccessToken;
            }

            if (refreshed.Outcome == TwitchTokenOutcome.Failed)
            {
                return Unreachable("WelriTia could not reach Twitch to renew its connection.");
            }

            // The renewal was refused for good. A token that Twitch will not accept is not a
            // connection.
            await ForgetAsync("Twitch needs you to connect again.", TwitchAuthState.SignInRequired, cancellationToken);
            return null;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Confirm with Twitch, checking at most once every <see cref="TwitchAuth.ValidationInterval"/>
    /// unless <paramref name="force"/>. Returns whether the connection still works.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> ValidateAsync(bool force = false, System.Threading.CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            await EnsureLoadedAsync(cancellationToken);
            if (_tokens is null)
            {
                return false;
            }

            var now = _clock.GetUtcNow();
            // Within the interval the last check is trusted and true is returned without a network
            // call; _lastValidatedAt starts at MinValue, so the first call always checks.
            if (force == false && now - _lastValidatedAt < TwitchAuth.ValidationInterval)
            {
                return true;
            }

            TwitchValidation? validation;
            try
            {
                validation = await _client.ValidateAsync(_tokens.AccessToken, cancellationToken);
            }
            catch (System.Exception error) when (error is not System.OperationCanceledException)
            {
                // Cannot tell. Keep the stored connection rather than forgetting a good one
                // because a request failed.
                Unreachable("WelriTia could not reach Twitch to check its connection.");
                return false;
            }

            // A null validation means Twitch answered and refused the token, unlike a thrown
            // request, so the connection is cleared.
            if (validation is null)
            {
                await ForgetAsync("Twitch no longer accepts this connection. Connect Twitch again.", TwitchAuthState.SignInRequired, cancellationToken);
                return false;
            }

            // The time is recorded before saving, so a failing save still counts as a check and
            // the next one waits a full interval.
            _lastValidatedAt = now;
            var refreshedTokens = _tokens with
            {
                UserId = validation.UserId,
                Login = validation.Login,
                Scopes = validation.Scopes,
                ExpiresAt = now + validation.ExpiresIn
            };
            await StoreAsync(refreshedTokens, cancellationToken);
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Disconnect by forgetting the stored connection.
    /// </summary>
    public async System.Threading.Tasks.Task DisconnectAsync(System.Threading.CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            await ForgetAsync("Twitch is not connected.", TwitchAuthState.NotConnected, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    private async System.Threading.Tasks.Task<TwitchAuthStatus> AcceptAsync(TwitchTokens tokens, System.Threading.CancellationToken cancellationToken)
    {
        // A refused token publishes NotConnected without touching the store, so any connection
        // already saved is left as it was.
        var validation = await _client.ValidateAsync(tokens.AccessToken, cancellationToken);
        if (validation is null)
        {
            return Publish(new TwitchAuthStatus(
                TwitchAuthState.NotConnected,
                "Twitch did not accept that connection. Try again."));
        }

        await _gate.WaitAsync(cancellationToken);
        try
        {
            // The expiry is counted from this moment, e.g. a check at 12:00:00 reporting 14400 seconds
            // left gives 16:00:00.
            _lastValidatedAt = _clock.GetUtcNow();
            var identified = tokens with
            {
                UserId = validation.UserId,
                Login = validation.Login,
                Scopes = validation.Scopes,
                ExpiresAt = _lastValidatedAt + validation.ExpiresIn
            };

            await StoreAsync(identified, cancellationToken);
            return Publish(Connected(identified));
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Give a freshly refreshed connection back the identity it always had. A refresh reply may
    /// lack the account ID and login, and without this a stored connection would quietly lose
    /// them.
    /// </summary>
    private TwitchTokens Carry(TwitchTokens refreshed)
    {
        // An empty string stands for a missing identity, because TwitchTokens keeps these as
        // non-null strings.
        return refreshed with
        {
            UserId = string.IsNullOrWhiteSpace(refreshed.UserId) ? _tokens?.UserId ?? "" : refreshed.UserId,
            Login = string.IsNullOrWhiteSpace(refreshed.Login) ? _tokens?.Login ?? "" : refreshed.Login
        };
    }

    private async System.Threading.Tasks.Task StoreAsync(TwitchTokens tokens, System.Threading.CancellationToken cancellationToken)
    {
        // Memory is updated before the save, so if saving throws this process still uses the new
        // tokens while the store keeps the old ones.
        _tokens = tokens;
        _loaded = true;
        await _store.SaveAsync(tokens, cancellationToken);

        // Only a change into Connected is published; renewals while already connected raise no
        // StatusChanged.
        if (Status.State != TwitchAuthState.Connected)
        {
            Publish(Connected(tokens));
        }
    }

    private async System.Threading.Tasks.Task ForgetAsync(string message, TwitchAuthState state, System.Threading.CancellationToken cancellationToken)
    {
        _tokens = null;
        // Marking loaded stops a later EnsureLoadedAsync from reading back the connection being
        // cleared if ClearAsync fails.
        _loaded = true;
        // Resetting the time makes the next validation after a new connection go to Twitch.
        _lastValidatedAt = System.DateTimeOffset.MinValue;
        await _store.ClearAsync(cancellationToken);
        Publish(new TwitchAuthStatus(state, message));
    }

    /// <summary>Keep a stored connection across a failure to contact Twitch.</summary>
    private string? Unreachable(string message)
    {
        Publish(new TwitchAuthStatus(TwitchAuthState.Unavailable, message, Login: _tokens?.Login));
        return null;
    }

    private async System.Threading.Tasks.Task EnsureLoadedAsync(System.Threading.CancellationToken cancellationToken)
    {
        if (_loaded)
        {
            return;
        }

        // Set before the read, so a store that throws is not read again and the service runs as
        // not connected.
        _loaded = true;
        _tokens = await _store.LoadAsync(cancellationToken);
    }

    private static TwitchAuthStatus Connected(TwitchTokens tokens)
        => new(TwitchAuthState.Connected, $"Connected to Twitch as {tokens.Login}.", Login: tokens.Login);

    private TwitchAuthStatus Publish(TwitchAuthStatus status)
    {
        // Status is set before the event, so a handler that reads Status sees the same value it
        // was given.
        Status = status;
        StatusChanged?.Invoke(status);
        return status;
    }
}
