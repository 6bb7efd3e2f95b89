/*
 * Turns a graph template string into a composite format string plus an ordered list of placeholder
 * parameters, then fills those parameters from a request's query values to build an rrdtool
 * command line. The constructor parses the template once. Each {…} in the text becomes {0}, {1}, …
 * in order, and the Parameter at the same list index supplies the value for that slot. GetCommand
 * produces counter file names prefixed with the app id, while GetDashBoardCommand produces bare
 * counter file names.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;

namespace ExitGames.Counter.Service.Graphs
{
	public class GraphTemplate
	{
		/// <summary>
		/// Parameters in placeholder order; entry i fills slot {i} of formatString, so
		/// ParseTemplate has to build both together.
		/// </summary>
		private readonly List<Parameter> parameterList;

		private string formatString;

		public GraphTemplate(string template)
		{
			this.parameterList = new List<Parameter>();
			this.ParseTemplate(template);
		}

		public string GetCommand(string appId, NameValueCollection parameter)
		{
			// With no placeholders the text is returned as is and never passes through
			// string.Format, so stray braces cannot make it throw.
			if (this.parameterList.Count == 0)
			{
				return this.formatString;
			}

			var values = new object[this.parameterList.Count];
			for (int index = 0; index < this.parameterList.Count; index++)
			{
				values[index] = this.parameterList[index].ToString(appId, parameter);
			}

			return string.Format(this.formatString, values);
		}

        public string GetDashBoardCommand(string appId, NameValueCollection parameter)
        {
            if (this.parameterList.Count == 0)
            {
                return this.formatString;
            }

            var values = new object[this.parameterList.Count];
            for (int index = 0; index < this.parameterList.Count; index++)
            {
                values[index] = this.parameterList[index].ToDashBoardString(parameter);
            }

            return string.Format(this.formatString, values);
        }

        private void ParseTemplate(string template)
		{
			// Each non-empty run between braces is one placeholder; e.g. "--start {start:-1h}
			// DEF:v={$cpu}:value:AVERAGE" gives formatString "--start {0} DEF:v={1}:value:AVERAGE"
			// with parameters "start:-1h" and "$cpu".
			Regex regex = new Regex(@"\{([^}]+)\}");
			var matches = regex.Matches(template);

			if (matches.Count == 0)
			{
				this.formatString = template;
				return;
			}

			var stringBuilder = new System.Text.StringBuilder();
			int currentPosition = 0;

			for (int i = 0; i < matches.Count; i++)
			{
				var match = matches[i];
				// Copies the literal text between the end of the previous placeholder and this
				// match, then writes the slot number in place of the placeholder.
				stringBuilder.Append(template, currentPosition, match.Index - currentPosition);
				stringBuilder.AppendFormat("{0}{1}{2}", '{', i, '}');
				currentPosition = match.Index + match.Length;

				this.parameterList.Add(new Parameter(match.Groups[1].Value));
			}

			// Copies the literal tail after the last placeholder.
			stringBuilder.Append(template, currentPosition, template.Length - currentPosition);
			this.formatString = stringBuilder.ToString();
		}

		#region Nested type: Parameter

		private class Parameter
		{
			private readonly string defaultValue;

			private readonly string name;

			private readonly ParamterType type;

			/// <summary>
			/// The text before the first colon is the name with its kind prefix, and the text after
			/// it is the default; anything past a second colon is ignored, so "a:b:c" gets default
			/// "b".
			/// </summary>
			public Parameter(string value)
			{
				var split = value.Split(':');

				// The "$$" test has to come first, since a "$$" name also starts with "$".
				if (split[0].StartsWith("$$"))
				{
					this.type = ParamterType.FixedCounter;
					this.name = split[0].Substring(2);
				}
				else if (split[0].StartsWith("$"))
				{
					this.type = ParamterType.CounterParameter;
					this.name = split[0].Substring(1);
				}
				else
				{
					this.type = ParamterType.Parameter;
					this.name = split[0];
				}

				this.defaultValue = split.Length > 1 ? split[1] : null;
			}

			/// <summary>
			/// Example with appId "App1": a plain parameter returns the query value or its default,
			/// "$cpu" with query cpu=Load gives "App1_Load.rrd", and "$$Load" gives "App1_Load.rrd"
			/// whatever the query holds.
			/// </summary>
			public string ToString(string appId, NameValueCollection parameter)
			{
				switch (this.type)
				{
					case ParamterType.Parameter:
						return Sanitize(parameter[this.name]) ?? this.defaultValue;
					case ParamterType.CounterParameter:
						// Path.GetFileName keeps only the last segment of the value, so "x/y/Load"
						// becomes "Load"; with no query value and no default the result is
						// "App1_.rrd".
						var counter = Path.GetFileName(Sanitize(parameter[this.name]) ?? this.defaultValue);
						return appId + "_" + counter + ".rrd";
					case ParamterType.FixedCounter:
						return appId + "_" + this.name + ".rrd";
				}

				return null;
			}

            /// <summary>
            /// Same lookup as ToString but without the app id prefix, giving names such as
            /// "Load.rrd" that are resolved against the working directory the caller runs rrdtool
            /// in.
            /// </summary>
            public string ToDashBoardString(NameValueCollection parameter)
            {
                switch (this.type)
                {
                    case ParamterType.Parameter:
                        return Sanitize(parameter[this.name]) ?? this.defaultValue;
                    case ParamterType.CounterParameter:
                        var counter = Path.GetFileName(Sanitize(parameter[this.name]) ?? this.defaultValue);
                        return counter + ".rrd";
                    case ParamterType.FixedCounter:
                        return  this.name + ".rrd";
                }

                return null;
            }

            /// <summary>
            /// Removes every double quote, so a query value cannot end or open a quoted argument on
            /// the rrdtool command line; null stays null so the default can take over.
            /// </summary>
            private static string Sanitize(string value)
            {
                return value == null ? null : value.Replace("\"", string.Empty);
            }

            private enum ParamterType
			{
				Parameter,

				CounterParameter,

				FixedCounter
			}
		}

		#endregion
	}
}
