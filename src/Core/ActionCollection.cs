using System;
using System.Collections.Generic;

namespace AlteRen.Core
{
    /// <summary>An ordered list of named steps that are run one after another.</summary>
    public class ActionCollection : List<ActionCollection.Step>
    {
        /// <summary>Adds a step.</summary>
        /// <param name="name">The name of the step.</param>
        /// <param name="failedName">The name shown when the step fails.</param>
        /// <param name="work">The work of the step; it returns an error text, empty on success.</param>
        public void Add(string name, string failedName, Func<string> work)
        {
            this.Add(new Step { Name = name, FailedName = failedName, Work = work });
        }

        /// <summary>Runs every step in order and records its result.</summary>
        /// <returns>Whether all steps passed.</returns>
        public bool Run()
        {
            foreach (Step step in this)
            {
                try
                {
                    step.Error = step.Work();
                }
                catch (Exception exception)
                {
                    step.Error = exception.Message;
                }
            }

            return this.TrueForAll(step => step.Passed);
        }

        /// <summary>A named step and its result.</summary>
        public class Step
        {
            /// <summary>Gets or sets the name of the step.</summary>
            public string Name { get; set; }

            /// <summary>Gets or sets the name shown when the step fails.</summary>
            public string FailedName { get; set; }

            /// <summary>Gets or sets the work of the step.</summary>
            public Func<string> Work { get; set; }

            /// <summary>Gets or sets the error text of the last run, empty on success.</summary>
            public string Error { get; set; }

            /// <summary>Gets whether the step has not failed.</summary>
            public bool Passed => string.IsNullOrEmpty(this.Error);

            /// <summary>Gets the name of the step, or the failed name with the error when it failed.</summary>
            public override string ToString()
            {
                return this.Passed ? this.Name : this.FailedName + ": " + this.Error;
            }
        }
    }
}
