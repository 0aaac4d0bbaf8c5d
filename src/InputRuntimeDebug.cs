/*
 * Shows a Rewired input debug overlay. Start looks up the player by the injected name, hooks the
 * action named by showWindowActionName so each press toggles drawing, caches the axis and button
 * actions, resolves idsAlwaysTrue to button actions and lays the windows out side by side. OnGUI
 * then draws one window for axes and one for buttons, filtered by search text; in set mode,
 * sliders and toggles push values through OnGUIControllerForRewired. Update forces the chosen
 * buttons true every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using TellaDor.Services;
using UnityEngine;
using Zenject;

public class InputRuntimeDebug : MonoBehaviour
{
    [Inject(Id = "InputPlayerName")] string inputPlayerName;
    [Inject] IInputService inputService;

    public bool drawInputDebug;
    public GUIStyle style;

    Player player;
    List<InputAction> axis;
    List<InputAction> buttons;
    private string axisSearch;
    private string buttonSearch;
    private bool setValues;

    public Rect axisScreen = new Rect(100, 300, 500, 500);
    private Rect buttonsScreen = new Rect(100, 300, 500, 500);
    private Rect gridScreen = new Rect(100, 300, 500, 200);


    private Vector2 scrollPositionAxis = Vector2.zero;
    private Vector2 scrollPositionButtons = Vector2.zero;

    [ActionIdProperty(typeof(RewiredActions))] public List<int> idsAlwaysTrue;
    public List<InputAction> actionsAlwaysTrue;

    public string showWindowActionName = "InputDebug";

    void Start()
    {
        axisSearch = String.Empty;
        buttonSearch = String.Empty;
        
        // The player lookup must succeed before anything else, since the delegate, the value reads
        // and OnDestroy all use it.
        player = ReInput.players.GetPlayer(inputPlayerName);
        player.AddInputEventDelegate(ShowWindow, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, showWindowActionName);
        axis = GetActionsByType(InputActionType.Axis);
        buttons = GetActionsByType(InputActionType.Button);
        GetButtonsToTrue();
        // With axisScreen at x 100 and width 500, the buttons window starts at x 620 and the grid
        // rect at 620 + 500 + 20 = 1140; each copies its width and y from the rect to its left.
        CalculateRectAtTheRight(axisScreen, ref buttonsScreen, 20);
        CalculateRectAtTheRight(buttonsScreen, ref gridScreen, 20);
    }

    /// <summary>
    /// Sets target's x, width and y from original but leaves target's height as it was.
    /// </summary>
    void CalculateRectAtTheRight(Rect original, ref Rect target, float horizontalOffset)
    {
        target.x = original.x + original.width + horizontalOffset;
        target.width = original.width;
        target.y = original.y;
    }
    
    /// <summary>
    /// Needs buttons to be filled first, since each id is looked up only among button actions; an
    /// id with no matching button is added as null.
    /// </summary>
    void GetButtonsToTrue()
    {
        actionsAlwaysTrue = new List<InputAction>();
        foreach (var id in idsAlwaysTrue)
        {
            actionsAlwaysTrue.Add(FindById(id));
        }
    }
    
    InputAction FindById(int id)
    {
        return buttons.Find((ia) => ia.id == id);
    }

    void OnDestroy()
    {
        player.RemoveInputEventDelegate(ShowWindow);
    }

    /// <summary>
    /// Each just-pressed event flips the flag, so one press opens the windows and the next press
    /// hides them.
    /// </summary>
    private void ShowWindow(InputActionEventData obj)
    {
        drawInputDebug = !drawInputDebug;
    }

    void OnGUI()
    {
        if (!drawInputDebug) return;
        DrawWindow(ref scrollPositionAxis, ref axisSearch, axis, axisScreen, "Axis");
        DrawWindow(ref scrollPositionButtons, ref buttonSearch, buttons, buttonsScreen, "Buttons");
    }

    /// <summary>
    /// The scroll offset and search text are passed by ref so the two windows keep their own values
    /// across frames, while the setValues toggle is shared by both windows.
    /// </summary>
    void DrawWindow(ref Vector2 scrollPosition, ref string stringSearch, List<InputAction> actionList, Rect screenRect, string windowName)
    {
        GUI.backgroundColor = Color.white;
        GUILayout.BeginArea(screenRect, windowName, GUI.skin.GetStyle("Box"));
        GUILayout.Space(20f);
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        setValues = GUILayout.Toggle(setValues, "Use Set Mode");
        stringSearch = GUILayout.TextField(stringSearch);
        // Copied into a local because a ref parameter can't be captured by the lambda below.
        var search = stringSearch;

        actionList.ForEach(action => { DrawInput(action, search); });
        screenRect.height = GUILayoutUtility.GetLastRect().yMax + 40;
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }


    /// <summary>
    /// Filters all mapped Rewired actions to one type, ordered by category id ascending and then by
    /// name descending within each category.
    /// </summary>
    List<InputAction> GetActionsByType(InputActionType actionType)
    {
        return ReInput.mapping.Actions
            .Where(inputAction => inputAction.type == actionType)
            .OrderBy(inputAction => inputAction.categoryId)
            .ThenByDescending(inputAction=>inputAction.name).ToList();
    }

    void Update()
    {
        foreach (var action in actionsAlwaysTrue)
        {
            OnGUIControllerForRewired.Instance.SetAction(action, true);
        }
    }

    /// <summary>
    /// A non-empty search hides any action whose name doesn't contain it, ignoring case; an empty
    /// search shows every action.
    /// </summary>
    void DrawInput(InputAction inputAction, string search)
    {
        if (inputAction.name.IndexOf(search, StringComparison.InvariantCultureIgnoreCase) == -1 &&
            !String.IsNullOrEmpty(search))
        {
            return;
        }

        if (inputAction.type == InputActionType.Axis)
        {
            var actionAxis = GetAxis(inputAction.id);
            // Axis rows are tinted green whenever the value isn't approximately zero.
            GUI.color = !Mathf.Approximately(actionAxis, 0) ? Color.green : Color.white;
            GUILayout.Label($"{inputAction.name}: {actionAxis.ToString("f2")}", style);
            if (setValues)
            {

                // The slider starts at the current reading, stays within -1 to 1, and its value is
                // written back on every OnGUI call, so the axis follows the slider while set mode
                // is on.
                actionAxis = GUILayout.HorizontalSlider(actionAxis, -1, 1);
                OnGUIControllerForRewired.Instance.SetAction(inputAction, actionAxis);
            }
        }
        else
        {
            var actionValue = GetButton(inputAction.id);
            GUI.color = actionValue ? Color.green : Color.white;
            if (setValues)
            {
                // Like the slider, the toggle shows the current state and writes its result back
                // each call, so unticking it forces the button false.
                actionValue = GUILayout.Toggle(actionValue, inputAction.name);
                OnGUIControllerForRewired.Instance.SetAction(inputAction, actionValue);
            }
            else
            {
                GUILayout.Label($"{inputAction.name}: {actionValue.ToString()}", style);
            }
        }

        // Resets the tint so later GUI elements are not colored by this row.
        GUI.color = Color.white;
    }

    /// <summary>
    /// selectionGrid holds its default value, Rewired, unless set elsewhere, in which case reads
    /// come from the player; otherwise they come from the injected input service.
    /// </summary>
    float GetAxis(int id)
    {
        if (selectionGrid == SelectionGrid.Rewired)
        {
            return player.GetAxis(id);
        }
        else
        {
            return inputService.GetAxis(id);
        }
    }

    bool GetButton(int id)
    {
        if (selectionGrid == SelectionGrid.Rewired)
        {
            return player.GetButton(id);
        }
        else
        {
            return inputService.GetButton(id);
        }
    }


    enum SelectionGrid
    {
        Rewired,
        InputService
    }

    private SelectionGrid selectionGrid;
}
