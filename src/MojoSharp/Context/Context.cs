/*
 * Holds a scene's smart objects, keyed by object name, and the objectives scripts declare, keyed
 * by alias. In both tables a repeated key overwrites the earlier entry. An undeclared objective is
 * logged and returned as null rather than thrown.
 */
using System.Collections.Generic;
using MojoSharp.SmartObjects;
using UnityEngine;

namespace MojoSharp.Context
{
    // What the scripts of a scene share: their smart objects by name and the exercise objectives.
    public class Context
    {
        public Dictionary<string, SmartObject> SmartObjects { get; } = new Dictionary<string, SmartObject>();
        public Objectives Objectives { get; } = new Objectives();

        /// <summary>
        /// A second object with the same name replaces the first in the table.
        /// </summary>
        public void AddSmartObject(SmartObject smartObject) => SmartObjects[smartObject.name] = smartObject;
    }

    public class Objective
    {
        public string Alias;
        public int Repetitions;
    }

    public class Objectives
    {
        readonly Dictionary<string, Objective> objectives = new Dictionary<string, Objective>();

        public void Declare(string alias, int repetitions) => objectives[alias] = new Objective { Alias = alias, Repetitions = repetitions };

        public Objective GetValue(string alias)
        {
            if (objectives.TryGetValue(alias, out var o)) return o;
            Debug.LogError($"[Mojo] objective '{alias}' was not declared");
            return null;
        }
    }
}
