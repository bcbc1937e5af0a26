/*
 * Buffers game updates in two directions. Outgoing updates arrive in wrapped batches and are
 * unpacked into single items, and the OutputReceived event fires once per item with the batch's
 * player id. Local inputs are wrapped one by one with a player id and match id, then queued. The
 * input queue exists only when the constructor is asked for it; without it, input writes still
 * fire InputWritten but store nothing. ReadUpdates and ReadGameInputs both drain the same input
 * queue, so whichever runs first takes everything.
 */
using System.Collections.Generic;

using TickShared;
using TickLogic;

/// <summary>
/// Queue to connect online tick updates to certain mono behavior.
/// </summary>
public class ClientGameUpdateQueue : IGameUpdateQueue {
    public delegate void InputDelegate(IncomingGameUpdate update);
    public delegate void OutputDelegate(OutgoingGameUpdate update, int playerId);

    public event InputDelegate InputWritten;
    public event OutputDelegate OutputReceived;

    public ClientGameUpdateQueue(bool queueInput) {
        _outputQueue = new Queue<OutgoingGameUpdate>();
        if (queueInput) {
            _inputQueue = new Queue<WrappedIncomingGameUpdate>();
        }
    }

    public void WriteUpdate(WrappedOutgoingGameUpdate wrappedUpdate) {
        foreach (var update in wrappedUpdate.Updates) {
            _outputQueue.Enqueue(update);
            if (OutputReceived != null) {
                OutputReceived(update, wrappedUpdate.PlayerId);
            }
        }
    }

    /// <summary>
    /// Returns the wrapped batches in arrival order and empties the queue, giving an empty list
    /// when nothing is queued.
    /// </summary>
    public List<WrappedIncomingGameUpdate> ReadUpdates() {
        List<WrappedIncomingGameUpdate> readData = new List<WrappedIncomingGameUpdate>();
        while (_inputQueue.Count > 0) {
            readData.Add(_inputQueue.Dequeue());
        }
        return readData;
    }

    /// <summary>
    /// Dequeues one update at a time and returns null when the queue is empty.
    /// </summary>
    public OutgoingGameUpdate ReadGameOutput() {
        OutgoingGameUpdate update = null;

        if (_outputQueue.Count > 0) {
            update = _outputQueue.Dequeue();
        }

        return update;
    }

    /// <summary>
    /// Flattens all queued batches into one list in order. It returns null, not an empty list, when
    /// nothing is queued or no input queue exists.
    /// </summary>
    public List<IncomingGameUpdate> ReadGameInputs() {
        List<IncomingGameUpdate> updates = null;

        if (_inputQueue != null && _inputQueue.Count > 0) {
            updates = new List<IncomingGameUpdate>();
            while (_inputQueue.Count > 0) {
                var queuedUpdate = _inputQueue.Dequeue();
                updates.AddRange(queuedUpdate.Updates);
            }
        }

        return updates;
    }

    public void WriteGameInput(IncomingGameUpdate update) {
        if (_inputQueue != null) {
            WrappedIncomingGameUpdate queuedUpdate = new WrappedIncomingGameUpdate();
            // Tutorial battles, debug mode and either tutorial manager stamp inputs as player 0.
            // Every other case uses the local player's id.
            if (SceneManager.MainGameInfo.GameType == MainGameSceneInfo.Type.TutorialBattle ||
                    SceneManager.MainGameInfo.IsDebugMode ||
                    Campaign1TutorialManager.IsRunning ||
                    Campaign2TutorialManager.IsRunning) {
                queuedUpdate.PlayerId = 0;
            } else {
                queuedUpdate.PlayerId = SceneManager.MainGameInfo.PlayerId;
            }
            queuedUpdate.MatchId = "0";
            queuedUpdate.Updates = new List<IncomingGameUpdate>();
            queuedUpdate.Updates.Add(update);
            WriteInput(queuedUpdate);
        }

        if (InputWritten != null) {
            InputWritten(update);
        }
    }

    /// <summary>
    /// Drops the batch silently when this queue was built without input queuing.
    /// </summary>
    public void WriteInput(WrappedIncomingGameUpdate wrappedUpdate) {
        if (_inputQueue != null) {
            _inputQueue.Enqueue(wrappedUpdate);
        }
    }

    public void ClearQueue() {
        if (_inputQueue != null) {
            _inputQueue.Clear();
        }
        _outputQueue.Clear();
    }

    private Queue<OutgoingGameUpdate> _outputQueue;
    private Queue<WrappedIncomingGameUpdate> _inputQueue;
}
