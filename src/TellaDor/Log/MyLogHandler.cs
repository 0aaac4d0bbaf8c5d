/*
 * Installs itself as Unity's logger handler on construction and forwards every call to the handler
 * it replaced. A call with exactly two arguments is treated as tag plus message and shown with a
 * grey tag.
 */
using System;
using UnityEngine;

namespace TellaDor.Log
{
	public class MyLogHandler : ILogHandler
	{
		/// <summary>
		/// The field initializer runs before the constructor body, so it captures the previous
		/// handler before it is replaced.
		/// </summary>
		protected ILogHandler defaultLogHandler = Debug.unityLogger.logHandler;
		protected const string tagFormat = " <color=#8F8F8FFF>[{0}]</color> {1}";

		public MyLogHandler()
		{
			Debug.unityLogger.logHandler = this;
		}

		public virtual void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
		{
			if (HasTag(args))
			{
				format =  tagFormat;
			}

			this.defaultLogHandler.LogFormat(logType, context, format, args);
		}

		public void LogException(Exception exception, UnityEngine.Object context)
		{
			this.defaultLogHandler.LogException(exception, context);
		}

		protected bool HasTag(params object[] args)
		{
			return args.Length == 2;
		}
	}
}
