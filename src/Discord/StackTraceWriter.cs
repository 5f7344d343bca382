/*
 * Formats a StackTrace as text, one "  at Type.Method[generics] (ParamType name, ...)" line per
 * frame followed by the frame's IL or native offset and file:line, ending with a local timestamp.
 * Generic instantiations are shown as their open definitions, and compiler-generated async state
 * machines are mapped back to the async method that declared them. CrashDumper uses
 * AppendStackTrace for every exception it records.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Linq;

namespace Discord
{
	internal class StackTraceWriter
	{
		private const string MessageTemplateIncorrectOffsetHead80 = "  at ";

		/// <summary>
		/// Throws and catches an exception so a debugger set to stop on thrown exceptions halts
		/// here, calls Debugger.Break, then formats the current stack into a local string.
		/// </summary>
		public static void PrintDebugStack()
		{
			try
			{
				throw new Exception();
			}
			catch(Exception)
			{
				Debugger.Break();
			}

			StackTrace stackTrace = new StackTrace();

			StringBuilder sb = new StringBuilder();
			AppendStackTrace(sb, false, stackTrace);

			var stat = sb.ToString();
		}



		/// <summary>
		/// pushed turns true after the first frame, so each later frame starts on a new line; first
		/// asks for a newline before the first frame as well. Returns whether any frame was
		/// written.
		/// </summary>
		public static bool AppendStackTrace(StringBuilder sb, bool first, StackTrace st)
		{
			var pushed = false;

            var i = 0;
            while (i < st.FrameCount)
            {
                var stackFrame = st.GetFrame(i);

                AppendMethodSignature(sb, stackFrame.GetMethod(), first || pushed, out var lastParsed, out var asyncMethod);

                // AppendMethodSignature always sets lastParsed to false, so every frame gets its
                // offset and location.
                if (!lastParsed)
                {
                    // With no IL offset (-1), both offsets are shown in angle brackets; otherwise
                    // the IL offset is shown in brackets. Example: IL offset 26 gives "
                    // [0x0001a]".
                    if(stackFrame.GetILOffset() == -1)
                        sb.AppendFormat(" <0x{0:x5} + 0x{1:x5}>", stackFrame.GetILOffset(), stackFrame.GetNativeOffset());
                    else
                        sb.AppendFormat(" [0x{0:x5}]", stackFrame.GetILOffset());

                    var fileName = stackFrame.GetFileName();

                    // Without debug symbols the file name is null and the line is 0, giving " in
                    // :0".
                    sb.AppendFormat(" in {0}:{1}", fileName, stackFrame.GetFileLineNumber());
                    pushed = true;
                }

                i++;
            }
			
			sb.AppendLine();
			
			
			sb.AppendLine(DateTime.Now.ToString());
			
			return pushed;
		}


		public static void AppendMethodSignature(StringBuilder sb, MethodBase m, bool first, out bool finale, out bool asyncMethod)
		{
			finale = false;

			Type typeInfo = m.DeclaringType;

			// For a closed generic type, the open definition is used, and the method is found
			// again on it by metadata token, so the signature shows type parameters instead of
			// concrete arguments.
			if (typeInfo.IsGenericType && !typeInfo.IsGenericTypeDefinition)
			{
				typeInfo = typeInfo.GetGenericTypeDefinition();

				foreach (MethodInfo methodInfo in typeInfo.GetMethods(BindingFlags.Public |
					                                  BindingFlags.NonPublic | BindingFlags.Static |
					                                  BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					if(methodInfo.MetadataToken == m.MetadataToken)
                    {
						m = methodInfo;
						break;
					}
				}
			}

			// A compiler-generated async state machine implements IAsyncStateMachine; ParseAsync
			// swaps its MoveNext for the async method it belongs to.
			asyncMethod = typeof(IAsyncStateMachine).IsAssignableFrom(typeInfo);
			if (asyncMethod)
			{
				ParseAsync(ref m, ref typeInfo);
			}

			if (first)
				sb.Append(Environment.NewLine);

			sb.Append(MessageTemplateIncorrectOffsetHead80);
			sb.Append(typeInfo.FullName);
			sb.Append(".");
			sb.Append(m.Name);

			if (m.IsGenericMethod)
			{
				m = ((MethodInfo)m).GetGenericMethodDefinition();
				var generics = m.GetGenericArguments();
				sb.Append("[");
				for (int i = 0; i < generics.Length; i++)
				{
					if (i > 0) sb.Append(",");
					sb.Append(generics[i].Name);
				}

				sb.Append("]");
			}

			var ps = m.GetParameters();

			sb.Append(" (");
			for (int j = 0; j < ps.Length; j++)
			{
				if (j > 0) sb.Append(", ");

				Type pType = ps[j].ParameterType;

				// Closed generic parameter types are shown as their definitions; a type with no
				// FullName, such as a generic parameter, is replaced by its ReflectedType when
				// there is one.
				if (pType.IsGenericType && !pType.IsGenericTypeDefinition)
				{
					pType = pType.GetGenericTypeDefinition();
				}
				else if(pType.FullName == null)
				{
					pType = pType.ReflectedType ?? pType;
				}

				sb.Append(pType.ToString());

				if (ps[j].Name != null)
				{
					sb.Append(" ");
					sb.Append(ps[j].Name);
				}
			}

			sb.Append(")");
		}


		/// <summary>
		/// Searches the state machine's enclosing type for a method whose
		/// AsyncStateMachineAttribute names this type, and on a match replaces both the method and
		/// the type. If the type is not nested or no method matches, both stay unchanged.
		/// </summary>
		private static void ParseAsync(ref MethodBase method, ref Type Type)
		{
			var memberType = Type.DeclaringType;
			if (memberType == null) return;

			var methods = memberType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static
			                                                              | BindingFlags.Public |
			                                                              BindingFlags.NonPublic);

			MethodInfo[] candidates = methods;
			foreach (var methodInfo in candidates)
			{
				var customAttributes = methodInfo.GetCustomAttributes<AsyncStateMachineAttribute>();
				if (customAttributes != null)
				{
					foreach (var asyncStateMachineAttribute in customAttributes)
					{
						if (asyncStateMachineAttribute.StateMachineType == Type)
						{
							method = methodInfo;
							Type = methodInfo.DeclaringType;
							return;
						}
					}
				}
			}
		}
	}
}
