/*
 * Runs a stack of game states. The top state receives input, foreground updates and fixed updates,
 * while every other stacked state receives background updates. Each state type is created once on
 * first use, cached, and bound to a root GameObject chosen by its type name from two parallel
 * serialized arrays. SetGameState pushes or replaces the top, BackUpGameState pops it, and
 * RewindToGameState pops down to a given type. They run hooks on the states leaving and entering
 * the top, toggle root objects, and record the state left as the previous one. Static events let
 * other code observe initialisation, activation and deactivation.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public sealed class GameStateManager : Singleton<GameStateManager>
{
    /// <summary>
    /// Parallel to rootGameStateObjects: entry i names the state type whose root is object i,
    /// matched by the type's short Name.
    /// </summary>
    [SerializeField]
    string[] rootGameStateTypeNames = new string[0];

    [SerializeField]
    GameObject[] rootGameStateObjects = new GameObject[0];

    Dictionary<string, GameObject> cachedRootGameStateObjects;
    Dictionary<Type, GameState> cachedGameStates = new Dictionary<Type, GameState>(ReflectionUtilities.TypeComparer.Comparer);
    Stack<GameState> gameStates = new Stack<GameState>();

    GameState previousGameState;

    public delegate void GameStateEventDelegate(GameState gameState);
    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public static event GameStateEventDelegate OnPostGameStateInitialisation = (GameState gameState) => { };
    public static event GameStateEventDelegate OnPostGameStateActivation = (GameState gameState) => { };
    public static event GameStateEventDelegate OnPreGameStateDeactivation = (GameState gameState) => { };

    public bool ShowGameStateStack;

    public void GetRootGameStateInformation(Dictionary<string, GameObject> rootInfo)
    {
        // Add throws on a duplicate name, and the object array is indexed by the name array's
        // length.
        rootInfo.Clear();

        for (int i = 0; i < rootGameStateTypeNames.Length; i++)
            rootInfo.Add(rootGameStateTypeNames[i], rootGameStateObjects[i]);
    }

    public void SetRootGameStateInformation(Dictionary<string, GameObject> rootInfo)
    {
        // The arrays are reallocated only when their size differs from the dictionary. Entries are
        // then written in the dictionary's enumeration order, keeping each pair aligned by index.
        if (rootGameStateTypeNames.Length == 0 || rootGameStateTypeNames.Length != rootInfo.Count)
            rootGameStateTypeNames = new string[rootInfo.Count];
        if (rootGameStateObjects.Length == 0 || rootGameStateObjects.Length != rootInfo.Count)
            rootGameStateObjects = new GameObject[rootInfo.Count];

        int i = 0;
        foreach (var pair in rootInfo)
        {
            rootGameStateTypeNames[i] = pair.Key;
            rootGameStateObjects[i] = pair.Value;
            i++;
        }
    }

    public GameState[] GetGameStateStack()
    {
        return gameStates.ToArray();
    }

    void Awake()
    {
        // ToDictionary throws if a type name appears twice. Array.IndexOf returns the first match,
        // so with distinct names each name maps to the object at its own index.
        cachedRootGameStateObjects = rootGameStateTypeNames.ToDictionary((x) => x, (x) => rootGameStateObjects[Array.IndexOf(rootGameStateTypeNames, x)]);
    }

    void Update()
    {
        if (gameStates.Count > 0)
        {
            GameState currentGameState = gameStates.Peek();
            currentGameState.OnInput();
            // Input handling may have switched states, so the foreground update runs only if the
            // state that took input is still on top.
            if (GetActiveGameState() == currentGameState)
                currentGameState.OnForegroundUpdate();

            // Enumerates the whole stack top first, skipping the state that took input.
            foreach (GameState nonForegroundState in gameStates)
            {
                if (nonForegroundState != currentGameState)
                    nonForegroundState.OnBackgroundUpdate();
            }
        }
    }

    void FixedUpdate()
    {
        if (gameStates.Count > 0)
            gameStates.Peek().OnForegroundFixedUpdate();
    }

    public static void SetGameState<T>(bool persistCurrentState = true, bool keepCurrentStateActive = false) where T : GameState
    {
        var gameStateType = typeof(T);
        bool newStateInitialised = false;

        // Each state type is instantiated and initialised once; later calls reuse the cached
        // object.
        if (!Singleton<GameStateManager>.Instance.cachedGameStates.ContainsKey(gameStateType))
        {
            Singleton<GameStateManager>.Instance.cachedGameStates.Add(gameStateType, Activator.CreateInstance<T>());
            Singleton<GameStateManager>.Instance.InitialiseGameState(Singleton<GameStateManager>.Instance.cachedGameStates[gameStateType]);
            newStateInitialised = true;
        }

        var newGameState = Singleton<GameStateManager>.Instance.cachedGameStates[gameStateType];

        // A state already anywhere on the stack stays where it is, and nothing else happens.
        if (!Singleton<GameStateManager>.Instance.gameStates.Contains(newGameState))
        {
            GameState currentGameState = GetActiveGameState();
            // An empty stack yields a NoGameState, whose hooks are skipped; it is still stored as
            // the previous state.
            if (!(currentGameState is NoGameState))
            {
                OnPreGameStateDeactivation(currentGameState);
                currentGameState.OnPreGameStateDeactivation();
            }

            Singleton<GameStateManager>.Instance.previousGameState = currentGameState;

            newGameState.OnPreGameStateActivation();
            // Without persistence the current top is popped, so the new state replaces it instead
            // of stacking on it.
            if (!persistCurrentState)
                Singleton<GameStateManager>.Instance.gameStates.Pop();
            Singleton<GameStateManager>.Instance.gameStates.Push(newGameState);
            newGameState.RootGameObject.SetActive(true);
            newGameState.OnPostGameStateActivation();
            OnPostGameStateActivation(newGameState);

            // The old state's post-deactivation hook runs only after the new state is fully
            // active. Its root stays visible only when it is persisted and either KeepAlive or
            // keepCurrentStateActive is set.
            if (!(currentGameState is NoGameState))
            {
                currentGameState.OnPostGameStateDeactivation();
                if ((!currentGameState.KeepAlive && !keepCurrentStateActive) || !persistCurrentState)
                    currentGameState.RootGameObject.SetActive(false);
            }

            // Fires after activation, so listeners see the new state already on top.
            if (newStateInitialised)
                OnPostGameStateInitialisation(newGameState);
        }
    }

    /// <summary>
    /// Returns a new NoGameState on each call when the stack is empty, so two such calls never
    /// return the same object.
    /// </summary>
    public static GameState GetActiveGameState()
    {
        if (Singleton<GameStateManager>.Instance.gameStates.Count > 0)
            return Singleton<GameStateManager>.instance.gameStates.Peek();
        else
            return new NoGameState();
    }

    /// <summary>
    /// Null both for an empty stack and when the top is not a T.
    /// </summary>
    public static T GetActiveGameState<T>() where T : GameState
    {
        if (Singleton<GameStateManager>.Instance.gameStates.Count > 0)
            return Singleton<GameStateManager>.instance.gameStates.Peek() as T;
        else
            return null;
    }

    public static GameState GetPreviousGameState()
    {
        if (Singleton<GameStateManager>.Instance.previousGameState == null)
            return new NoGameState();
        return Singleton<GameStateManager>.Instance.previousGameState;
    }

    public static bool WasPreviousGameState<T>() where T : GameState
    {
        if (Singleton<GameStateManager>.instance.previousGameState == null)
            return false;
        return Singleton<GameStateManager>.Instance.previousGameState is T;
    }

    /// <summary>
    /// Checks only the top, and 'is T' also matches subclasses of T.
    /// </summary>
    public static bool IsGameStateActive<T>() where T : GameState
    {
        if (Singleton<GameStateManager>.Instance.gameStates.Count == 0)
            return false;
        return Singleton<GameStateManager>.Instance.gameStates.Peek() is T;
    }

    /// <summary>
    /// Binds the root object by writing the private field rootGameObject through reflection. With
    /// no entry for the type name, an error is logged and OnInitialisation is not called.
    /// </summary>
    void InitialiseGameState(GameState gameState)
    {
        if (cachedRootGameStateObjects.ContainsKey(gameState.GetType().Name))
        {
            var rootGameObject = cachedRootGameStateObjects[gameState.GetType().Name];
            ReflectionUtilities.SetPrivateFieldOnObject(gameState, "rootGameObject", rootGameObject, true);
            gameState.OnInitialisation();
        }
        else
        {
            Debug.LogError("A root GameObject for gamestate " + gameState.ToString() + " could not be found.");
        }
    }

    /// <summary>
    /// Pops the top, runs its deactivation hooks and hides its root unless it is KeepAlive. Then it
    /// runs the activation hooks of the state below and shows that state's root. Unlike
    /// SetGameState, only the deactivation event is raised. An empty stack does nothing.
    /// </summary>
    public static void BackUpGameState()
    {
        if (Singleton<GameStateManager>.Instance.gameStates.Count > 0)
        {
            var oldGameState = Singleton<GameStateManager>.Instance.gameStates.Peek();
            Singleton<GameStateManager>.Instance.previousGameState = oldGameState;

            OnPreGameStateDeactivation(oldGameState);
            oldGameState.OnPreGameStateDeactivation();

            Singleton<GameStateManager>.Instance.gameStates.Pop();
            oldGameState.OnPostGameStateDeactivation();
            if (!oldGameState.KeepAlive)
                oldGameState.RootGameObject.SetActive(false);

            if (Singleton<GameStateManager>.Instance.gameStates.Count > 0)
            {
                var previousGameState = Singleton<GameStateManager>.Instance.gameStates.Peek();
                previousGameState.OnPreGameStateActivation();
                previousGameState.RootGameObject.SetActive(true);
                previousGameState.OnPostGameStateActivation();
            }
        }
    }

    /// <summary>
    /// The early return uses 'is T', while the search below needs an exact type match.
    /// </summary>
    public static void RewindToGameState<T>() where T : GameState
    {
        if (IsGameStateActive<T>())
            return;

        bool stateFoundInStack = false;
        foreach (var gameState in Singleton<GameStateManager>.Instance.gameStates)
        {
            if (gameState.GetType() == typeof(T))
            {
                stateFoundInStack = true;
                break;
            }
        }

        // E.g. stack Menu, Map, Battle (top), rewinding to Menu: Battle is popped as the first
        // candidate and hidden, then Map is popped and hidden, then Menu matches. Menu and then
        // Battle are pushed back, and BackUpGameState pops Battle with its hooks and activates
        // Menu. States passed over only have their roots hidden, with no hooks.
        if (stateFoundInStack)
        {
            var currentGameState = GetActiveGameState();
            var nextGameState = Singleton<GameStateManager>.Instance.gameStates.Pop();

            while (true)
            {
                if (nextGameState.GetType() == typeof(T))
                {
                    Singleton<GameStateManager>.Instance.gameStates.Push(nextGameState);
                    Singleton<GameStateManager>.Instance.gameStates.Push(currentGameState);
                    BackUpGameState();
                    break;
                }
                else
                {
                    nextGameState.RootGameObject.SetActive(false);
                    nextGameState = Singleton<GameStateManager>.Instance.gameStates.Pop();
                }
            }
        }
        else
        {
            // Thrown before anything is popped, so the stack is unchanged.
            throw new Exception("Game state rewind failed, the specified state is not on the stack.");
        }
    }
}
