/*
 * Shared building blocks for instrument models: the base exception, the *IDN? query text, parsing
 * of its reply, and checking a model name against the names a mainframe accepts.
 */
using System;

namespace Agilent.B1500.Instrumentation.Models.Generic.Intrinsics
{
    public class GenericException : ApplicationException
    {
        public GenericException(string message) : base(message)
        {
        }
    }

    public class IdnQ488_2
    {
        public string ToCommandString()
        {
            return "*IDN?";
        }
    }

    /// <summary>
    /// The reply to *IDN?: manufacturer, model, serial number and firmware revision.
    /// </summary>
    public class IdnQR488_2
    {
        public string Model { get; private set; }

        public static IdnQR488_2 Parse(string[] response)
        {
            // Exactly four fields are required; any other count throws, with the fields rejoined
            // by commas as the message.
            if (response.Length != 4)
            {
                throw new FormatException(string.Join(",", response));
            }
            return new IdnQR488_2 { Model = response[1] };
        }
    }

    public class ModelName
    {
        private readonly string name;
        private readonly string[] models;

        protected ModelName(string name, params string[] models)
        {
            this.name = name;
            this.models = models;
        }

        public bool Validate()
        {
            // Matching is exact and case-sensitive, so "4156C" passes for the 4155C/4156C list but
            // "4156c" fails.
            return Array.IndexOf(models, name) >= 0;
        }
    }
}
