// Replaces Thorlabs' shared library (Thorlabs.WPF.SharedLibrary): the pages of the options window.
using System;
using System.Collections.Generic;

namespace Thorlabs.WPF.SharedLibrary.Option
{
    public class OptionService
    {
        public OptionService()
        {
            Options = new List<OptionModel>();
        }

        public List<OptionModel> Options { get; private set; }

        public void Add(OptionModel option)
        {
            Options.Add(option);
        }
    }

    public class OptionModel
    {
        public string DisplayName { get; set; }

        public Type ViewType { get; set; }

        public object[] Params { get; set; }
    }
}
