namespace Melrotro.Core.Activity;

/// What a coding agent's session is doing right now.
public enum AgentPhase { Busy, Waiting, Success, Idle }
