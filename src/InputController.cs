/*
 * Wraps Rewired player 0 as the game's input source. Awake caches the player and subscribes to
 * controller connect and disconnect events. Those events, the saved last controller type and
 * OnChangeMapController's cycling pick which controller type and id are active. The controllerMap
 * property turns that selection into the Default map, which rebinding and binding lookups use. A
 * rebind goes from OnChangeInput to a coroutine that starts InputMapper after a 0.2 s delay and
 * disables all maps; OnStopped enables them again and runs the caller's callback. Static helpers
 * answer button, axis and menu-navigation queries by casting KeyFunction to a Rewired action id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Rewired;

public class InputController : MonoBehaviour
{
    /// <summary>
    /// Read only by OnGetKeyForFunc.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    List<KeyAssigment> assignedKeys = new List<KeyAssigment>();

    /// <summary>
    /// One stored binding. A non-empty axisName wins over key when OnGetKeyForFunc builds a display
    /// name.
    /// </summary>
    [System.Serializable]
    public class KeyAssigment
    {
        public KeyFunction func;
        public KeyCode key;
        public string axisName = "";
        public int axisValue;
        public int index = 1;

        public KeyAssigment(KeyFunction _func, KeyCode _key, int _index, string _axisName = "", int _axisValue = 0)
        {
            func = _func;
            key = _key;
            index = _index;
            axisName = _axisName;
            axisValue = _axisValue;
        }
    }

    [SerializeField]
    List<ControllerData> listOfDefinedControllers = new List<ControllerData>();

    public static InputController Instance { get; private set; }

    Player playerA;

    ControllerType _selectedControllerType;

    /// <summary>
    /// Every assignment is logged in debug builds.
    /// </summary>
    private ControllerType selectedControllerType
    {
        get
        {
            return _selectedControllerType;
        }
        set
        {
            _selectedControllerType = value;

            if (Debug.isDebugBuild)
            {
                Debug.Log("Active Controller:" + _selectedControllerType);
            }
        }
    }

    int selectedControllerId;
    int selectedControllerIndex;

    /// <summary>
    /// Null when there is no selected controller. Otherwise it is the map whose category and layout
    /// are both named "Default".
    /// </summary>
    ControllerMap controllerMap
    {
        get
        {
            Controller curController = this.controller;
            if (curController == null) return null;
            return playerA.controllers.maps.GetMap(curController.type, curController.id, "Default", "Default");
        }
    }

    Controller controller
    {
        get
        {
            // Returns whatever Rewired gives for the selected type and id.
            return this.playerA.controllers.GetController(selectedControllerType, selectedControllerId);
        }
    }

    //SETTINGS MAP
    static int indexOfMap = 0;

    /// <summary>
    /// Set by OnProcesInputChange and run from OnStopped. It stays set until the next OnChangeInput
    /// replaces it.
    /// </summary>
    System.Action callbackForInputSuccess;

    /// <summary>
    /// Controller types other than joystick and keyboard give the "unknown" text.
    /// </summary>
    public static string GetCurrentDeviceName()
    {
        if (Instance.selectedControllerType == ControllerType.Joystick)
        {
            return LocalizationManager.OnGetValue("INPUT_JOYSTICK");
        }

        if (Instance.selectedControllerType == ControllerType.Keyboard)
        {
            return LocalizationManager.OnGetValue("INPUT_KEYBOARD");
        }

        return LocalizationManager.OnGetValue("INPUT_UNKNOWN");
    }

    /// <summary>
    /// Slots are numbered with the keyboard first, if present, and the joysticks after it in list
    /// order. The selection moves one slot forward or back and wraps around. It returns the new
    /// device's name or an error text.
    /// </summary>
    public static string OnChangeMapController(bool next)
    {
        string deviceName = "";

        // With a keyboard and 2 joysticks, lastSlot = -1 + 1 + 2 = 2. With no devices it stays -1.
        int lastSlot = -1;
        bool hasKeyboard = Instance.playerA.controllers.hasKeyboard;
        lastSlot += hasKeyboard ? 1 : 0;
        lastSlot += Instance.playerA.controllers.joystickCount;

        if (lastSlot < 0)
        {
            return "ERROR - NO DEVICES";
        }

        indexOfMap = 0;

        // A selected keyboard keeps slot 0. A joystick starts just after the keyboard slot, and
        // with more than one joystick its list position is added.
        if (Instance.selectedControllerType == ControllerType.Joystick)
        {
            int countJoystick = Instance.playerA.controllers.Joysticks.Count;
            indexOfMap = hasKeyboard ? 1 : 0;

            if (countJoystick > 1)
            {
                for (int i = 0; i < Instance.playerA.controllers.Joysticks.Count; i++)
                {
                    // Matches by id, so two joysticks that share a name are told apart.
                    if (Instance.playerA.controllers.Joysticks[i].id == Instance.controller.id)
                    {
                        indexOfMap += i;
                        break;
                    }
                }
            }
        }

        // Keyboard plus 2 joysticks, on slot 2 with next: 3 is above 2, so the selection wraps to
        // 0, the keyboard.
        indexOfMap += next ? 1 : -1;

        if (indexOfMap < 0)
        {
            indexOfMap = lastSlot;
        }
        else if (indexOfMap > lastSlot)
        {
            indexOfMap = 0;
        }

        // Slot 0 is the keyboard only when one exists; without a keyboard, slot 0 is the first
        // joystick.
        if (indexOfMap == 0 && hasKeyboard)
        {
            Instance.selectedControllerType = ControllerType.Keyboard;
            deviceName = "KEYBOARD";
        }
        else
        {
            Instance.selectedControllerType = ControllerType.Joystick;

            // Turns the slot into a joystick list position by skipping the keyboard slot.
            int joystickIndex = indexOfMap;

            if (hasKeyboard){
                joystickIndex--;
            }

            if (joystickIndex > Instance.playerA.controllers.joystickCount)
            {
                deviceName = "ERROR - CONTROLLER COUNT";
            }
            else
            {
                // Stores Rewired's controller id, not the list position, because the controller
                // property looks up by id.
                Instance.selectedControllerId = Instance.playerA.controllers.Joysticks[joystickIndex].id;
                var joystick = Instance.playerA.controllers.GetController(ControllerType.Joystick, Instance.selectedControllerId);

                if (joystick != null)
                {
                    deviceName = joystick.name;
                }
                else
                {
                    deviceName = "ERROR - NO CONTROLLER";
                }
            }
        }

        return deviceName;
    }

    public static bool hasAnyControllerAttached
    {
        get
        {
            if (Instance.playerA.controllers.hasKeyboard || Instance.playerA.controllers.joystickCount > 0)
            {
                return true;
            }

            return false;
        }
    }

    public static string OnGetControllerName()
    {
        return Instance.controller.name;
    }

    /// <summary>
    /// The first definition whose name matches decides. A buttonID outside its button list ends the
    /// search, so the result is null.
    /// </summary>
    public static ControllerDataMap OnGetControllerButtonVisual(string controllerName, int buttonID)
    {
        for (int i = 0; i < Instance.listOfDefinedControllers.Count; i++)
        {
            //Found correct visuals
            if (Instance.listOfDefinedControllers[i].controllerName == controllerName)
            {
                if (buttonID >= Instance.listOfDefinedControllers[i].listOfButtons.Count || buttonID < 0)
                {
                    break;
                }

                return Instance.listOfDefinedControllers[i].listOfButtons[buttonID];
            }
        }

        return null;
    }

    //SETTINGS MAP

    private InputMapper inputMapper = new InputMapper();

    /// <summary>
    /// Mouse movement is ignored while listening. A modifier key such as Shift may be bound on its
    /// own, but key-plus-modifier combinations are not accepted.
    /// </summary>
    void OnInitInputMapper()
    {
        // Ignore mouse movement axes
        inputMapper.options.ignoreMouseXAxis = true;
        inputMapper.options.ignoreMouseYAxis = true;
        inputMapper.options.allowKeyboardModifierKeyAsPrimary = true;
        inputMapper.options.allowKeyboardKeysWithModifiers = false;

        Debug.Log("Current Controller: " + this.controller.name);
    }

    InputMapper.ConflictFoundEventData conflictData;
    bool firstCheckDone = false;

    /// <summary>
    /// A conflict with a protected assignment cancels the new binding; any other conflict replaces
    /// the existing binding.
    /// </summary>
    void OnConflictFound(InputMapper.ConflictFoundEventData data)
    {
        Debug.Log("OnConflictFound For input!");

        conflictData = data;

        // Replace conflicts unless the assignment is protected
        if (data.isProtected)
        {
            conflictData.responseCallback(InputMapper.ConflictResponse.Cancel);
        }
        else
        {
            conflictData.responseCallback(InputMapper.ConflictResponse.Replace);
        }
    }

    void OnErrorFound(InputMapper.ErrorEventData data)
    {
        Debug.Log("OnErrorFound For input!");
    }

    void OnCancelCall(InputMapper.CanceledEventData data)
    {
        Debug.Log("OnCancelCall For input!");
    }

    void OnStartCall(InputMapper.StartedEventData data)
    {
        Debug.Log("OnStartCall For input!");
    }

    void OnTimedOutCall(InputMapper.TimedOutEventData data)
    {
        Debug.Log("OnTimedOutCall For input!");
    }

    /// <summary>
    /// Each accepted binding is saved to Rewired's user data store at once.
    /// </summary>
    void OnInputMapped(InputMapper.InputMappedEventData data)
    {
        Debug.Log("New Input Assigned! [" + data.actionElementMap.ToString());
        ReInput.userDataStore.Save();
    }

    /// <summary>
    /// Enables again the maps that StartListeningDelayed disabled, after the callback runs.
    /// </summary>
    void OnStopped(InputMapper.StoppedEventData data)
    {
        Debug.Log("Stoped Wait for input!");

        if (callbackForInputSuccess != null)
        {
            callbackForInputSuccess();
        }

        playerA.controllers.maps.SetAllMapsEnabled(true);
    }

    void Subscribe()
    {
        // Removing everything first means a repeated OnEnable cannot register handlers twice. It
        // also stops any listening already in progress.
        Unsubscribe();

        inputMapper.InputMappedEvent += OnInputMapped;
        inputMapper.StoppedEvent += OnStopped;
        inputMapper.ConflictFoundEvent += OnConflictFound;
        inputMapper.ErrorEvent += OnErrorFound;
        inputMapper.CanceledEvent += OnCancelCall;
        inputMapper.StartedEvent += OnStartCall;
        inputMapper.TimedOutEvent += OnTimedOutCall;
    }

    void Unsubscribe()
    {
        inputMapper.RemoveAllEventListeners();
        inputMapper.Stop();
    }

    void OnEnable()
    {
        Subscribe();
    }

    void OnDisable()
    {
        Unsubscribe();
    }

    /// <summary>
    /// A saved joystick type, or no saved type (-1), adopts the newly connected controller. Any
    /// other saved type leaves the selection unchanged. The index follows OnChangeMapController's
    /// slot numbering: 1 with a keyboard, 0 without.
    /// </summary>
    void OnCheckLastConnected(ControllerStatusChangedEventArgs args)
    {
        int lastControllerType = PlayerPrefs.GetInt("LastControllerType", -1);

        if (lastControllerType == (int)ControllerType.Joystick || lastControllerType == -1)
        {
            //if Controller is joystick
            selectedControllerType = ControllerType.Joystick;
            selectedControllerId = args.controllerId;
            selectedControllerIndex = playerA.controllers.hasKeyboard ? 1 : 0;
            OnSaveLastController();
        }
    }

    public static void OnSettingsOpen()
    {
        // Once set, later connect events no longer change the selection automatically.
        Instance.firstCheckDone = true;
    }

    public static void OnSettingsClose()
    {
        Instance.OnSaveLastController();
    }

    void OnSaveLastController()
    {
        PlayerPrefs.SetInt("LastControllerType", (int)selectedControllerType);
        // Only OnCheckLastConnected writes this index, so cycling devices in settings does not
        // change it.
        PlayerPrefs.SetInt("LastControllerIndex", selectedControllerIndex);
        PlayerPrefs.Save();
    }

    // CONTROLLER HANDLER 

    void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
        Debug.Log("A controller was connected! Name = " + args.name + " Id = " + args.controllerId + " Type = " + args.controllerType);
        // Only the first connect event is acted on, unless OnSettingsOpen has already blocked it.
        if (!firstCheckDone)
        {
            firstCheckDone = true;
            OnCheckLastConnected(args);
        }
    }

    // Called when a controller is disconnected
    void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        Debug.Log("A controller was disconnected! Name = " + args.name + " Id = " + args.controllerId + " Type = " + args.controllerType);
        // Only a disconnect of the selected device changes anything.
        if (selectedControllerType == args.controllerType && selectedControllerId == args.controllerId)
        {
            //don't wait, if controller disconnected we immediately fall back to the keyboard
            selectedControllerType = ControllerType.Keyboard;
            selectedControllerId = 0;
        }
    }

    // Called when a controller is about to be disconnected. This is NOT sent when a controller is deactivated.
    void OnControllerPreDisconnect(ControllerStatusChangedEventArgs args)
    {
        Debug.Log("A controller is being disconnected! Name = " + args.name + " Id = " + args.controllerId + " Type = " + args.controllerType);
    }

    void OnDestroy() {
        // The ReInput events are static and outlive this object, so the handlers must be removed
        // here. For a destroyed duplicate, which never subscribed, removal has no effect.
        ReInput.ControllerConnectedEvent -= OnControllerConnected;
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
        ReInput.ControllerPreDisconnectEvent -= OnControllerPreDisconnect;
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);
            // Player 0 is cached before subscribing, because the handlers read it.
            playerA = ReInput.players.GetPlayer(0);

            // Subscribe to events
            ReInput.ControllerConnectedEvent += OnControllerConnected;
            ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
            ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    void Start()
    {
        OnInitInputMapper();
    }

    /// <summary>
    /// Loads the Default map again for the selected controller, which discards custom bindings, and
    /// saves the result.
    /// </summary>
    public static void OnResetInput()
    {
        if (Debug.isDebugBuild)
        {
            Debug.LogError("Reset Controller [" + Instance.selectedControllerType + " | " + Instance.selectedControllerId + " | " + Instance.controller.name);
        }

        Instance.playerA.controllers.maps.LoadMap(Instance.selectedControllerType, Instance.selectedControllerId, "Default", "Default");
        ReInput.userDataStore.Save();
    }

    public static void OnParseInput(List<GameSettings.ControlZones> possibleActions)
    {
        for (int i = 0; i < possibleActions.Count; i++)
        {
            GameSettings.ControlZones zone = possibleActions[i];

            if (zone.func != KeyFunction.Null)
            {
                // The list is cleared first, so mapID holds only the element map ids bound to the
                // action right now.
                zone.mapID.Clear();
                IList<ActionElementMap> buttonMap = Instance.controllerMap.ElementMapsWithAction((int)zone.func);

                for (int k = 0; k < buttonMap.Count; k++)
                {
                    zone.mapID.Add(buttonMap[k].id);
                }

                if (zone.visualButtonP != null)
                {
                    zone.visualButtonP.OnInitButton(0, false);
                }

                if (zone.visualButtonN != null)
                {
                    zone.visualButtonN.OnInitButton(0, false);
                }
            }
        }
    }

    public static void OnChangeInput(int actionID, int mapID, AxisRange axisRange = AxisRange.Full, System.Action callback = null)
    {
        Instance.OnProcesInputChange(actionID, mapID, axisRange, callback);
    }

    /// <summary>
    /// The callback is stored before the coroutine starts, so OnStopped can find it.
    /// </summary>
    void OnProcesInputChange(int actionID, int mapID, AxisRange axisRange = AxisRange.Full, System.Action callback = null)
    {
        callbackForInputSuccess = callback;
        StartCoroutine(StartListeningDelayed(actionID, mapID, axisRange));
    }

    IEnumerator StartListeningDelayed(int actionID, int mapID = -1, AxisRange axisRange = AxisRange.Full)
    {
        // Real time is used, so the delay also passes while time scale is 0. Input given during
        // the delay is not captured.
        yield return new WaitForSecondsRealtime(0.2f);
        inputMapper.Start(new InputMapper.Context()
        {
            actionId = actionID,
            controllerMap = controllerMap,
            actionRange = axisRange,
            actionElementMapToReplace = (mapID != -1) ? controllerMap.GetElementMap(mapID) : null,
        });

        // All maps are off while listening, so the pressed key does not also trigger game actions;
        // OnStopped enables them again.
        playerA.controllers.maps.SetAllMapsEnabled(false);

        Debug.Log("Waiting For input!");
    }

    /// <summary>
    /// Returns a single space when no stored binding matches both the function and the index.
    /// </summary>
    public string OnGetKeyForFunc(int index, KeyFunction func)
    {
        string keyName = " ";

        for (int i = 0; i < assignedKeys.Count; i++)
        {
            if (assignedKeys[i].func == func && assignedKeys[i].index == index)
            {
                if (assignedKeys[i].axisName != "")
                {
                    keyName = assignedKeys[i].axisName;
                    break;
                }
                else
                {
                    keyName = assignedKeys[i].key.ToString();
                    break;
                }
            }
        }

        return keyName;
    }

    // Called when navigation X pressed
    public static bool isNavigationCancelPressed
    {
        get
        {
            // Cancel fires on any of three actions, and accept below on any of three others.
            return (isButtonDown(KeyFunction.Jump) || isButtonDown(KeyFunction.SideMove) || isButtonDown(KeyFunction.StopBack));
        }
    }

    // Called when navigation Square pressed
    public static bool isNavigationAcceptPressed
    {
        get
        {
            return (isButtonDown(KeyFunction.Activate) || isButtonDown(KeyFunction.PickDrop) || isButtonDown(KeyFunction.Tasks));
        }
    }

    // Called when navigation Navigation Left pressed
    public static bool isNavigationLeftPressed
    {
        get
        {
            // Left and down read the negative side of the axis actions; right and up read the
            // positive side through isButtonDown.
            return Instance.playerA.GetNegativeButtonDown((int)KeyFunction.MoveHorizontal);
        }
    }

    // Called when navigation Navigation Right pressed
    public static bool isNavigationRightPressed
    {
        get
        {
            return isButtonDown(KeyFunction.MoveHorizontal);
        }
    }

    // Called when navigation Navigation Up pressed
    public static bool isNavigationUpPressed
    {
        get
        {
            return isButtonDown(KeyFunction.MoveVertical);
        }
    }

    // Called when navigation Navigation Down pressed
    public static bool isNavigationDownPressed
    {
        get
        {
            return Instance.playerA.GetNegativeButtonDown((int)KeyFunction.MoveVertical);
        }
    }

    public static Vector3 OnGetMovementVec
    {
        get
        {
            // Reads the actions by name rather than by KeyFunction id. Each axis is clamped to
            // -1..1, and y stays 0.
            float x = Instance.playerA.GetAxisRaw("Move Horizontal");
            float z = Instance.playerA.GetAxisRaw("Move Vertical");

            return new Vector3(Mathf.Clamp(x, -1, 1), 0, Mathf.Clamp(z, -1, 1));
        }
    }

    public static float OnGetMovementValue(bool valueX)
    {
        return Mathf.Clamp(Instance.playerA.GetAxisRaw((valueX) ? "Move Horizontal" : "Move Vertical"), -1, 1);
    }

    public static bool isButtonDown(KeyFunction id)
    {
        return Instance.playerA.GetButtonDown((int)id);
    }

    public static bool isButtonUp(KeyFunction id)
    {
        return Instance.playerA.GetButtonUp((int)id);
    }

    public static bool isButtonHold(KeyFunction id)
    {
        return Instance.playerA.GetButton((int)id);
    }

    public static bool isAnyButtonDown
    {
        get
        {
            // The negative side of an axis counts as a press too.
            if (Instance.playerA.GetAnyButtonDown() || Instance.playerA.GetAnyNegativeButtonDown())
            {
                return true;
            }

            return false;
        }
    }

    public static string OnGetKeyboardKeyAssigned(KeyFunction value, AxisRange axisValue = AxisRange.Full)
    {
        // Returns the name of the first element map for which ShowInField accepts axisValue, or
        // "Not Assigned!" when there is none.
        IList<ActionElementMap> elementMaps = Instance.controllerMap.ElementMapsWithAction((int)value);

        for (int i = 0; i < elementMaps.Count; i++)
        {
            if (elementMaps[i].ShowInField(axisValue))
            {
                return elementMaps[i].elementIdentifierName;
            }
        }

        return "Not Assigned!";
    }

    public static int OnGetInputAssignedID(KeyFunction value, AxisRange axisValue = AxisRange.Full)
    {
        // Same search as above, but returns the element's identifier id, or -1 when there is no
        // match.
        IList<ActionElementMap> elementMaps = Instance.controllerMap.ElementMapsWithAction((int)value);

        for (int i = 0; i < elementMaps.Count; i++)
        {
            if (elementMaps[i].ShowInField(axisValue))
            {
                return elementMaps[i].elementIdentifierId;
            }
        }

        return -1;
    }
}
