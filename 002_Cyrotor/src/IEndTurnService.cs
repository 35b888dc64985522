/*
 * Service for ending turns that exposes the turn number and end-turn time and duration as doubles.
 * Callers register validators and can-execute validators, and events fire for requests,
 * validation, time changes and client state changes.
 */
using System;


public interface IEndTurnService : Cyrotor.Unity.Framework.IService
{
    // Events
    event EventHandler EndTurnValidated;

    event EventHandler EndTurnRequested;

    event EventHandler<EndTurnTimeChangedEventArgs> EndTurnTimeChanged;

    event EventHandler<GameClientStateChangeEventArgs> GameClientStateChange;

	// Properties

	int Turn { get; }

    double EndTurnTime { get; }

    double EndTurnDuration { get; }

    bool CanEndTurn();

    void RegisterCanExecuteValidator(Func<bool> canExecuteValidator);

    /// <summary>
    /// Validators take a bool and return a bool, unlike can-execute validators, which take no
    /// argument.
    /// </summary>
    void RegisterValidator(Func<bool, bool> endTurnValidator);

    bool TryToEndTurn();

    void UnregisterCanExecuteValidator(Func<bool> canExecuteValidator);

    void UnregisterValidator(Func<bool, bool> endTurnValidator);

    void ChangeEndTurnTime(double endTurnTime, double endTurnTimerDuration);
}
