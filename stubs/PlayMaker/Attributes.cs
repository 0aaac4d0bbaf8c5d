// Stand-in for PlayMaker (HutongGames.PlayMaker): inspector attributes used on actions.
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// This stub defines only eight hints, while PlayMaker's UIHint has many more, so the numeric
    /// values need not match.
    /// </summary>
    public enum UIHint { None, Description, Variable, FsmString, FsmObject, FsmFloat, FsmBool, FsmGameObject }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public string Category { get; }
        public ActionCategoryAttribute(string category) { Category = category; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class TooltipAttribute : Attribute
    {
        public string Text { get; }
        public TooltipAttribute(string text) { Text = text; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class UIHintAttribute : Attribute
    {
        public UIHint Hint { get; }
        public UIHintAttribute(UIHint hint) { Hint = hint; }
    }
}
