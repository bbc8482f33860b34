// Stand-in for Autodesk Revit (a CAD system that is not rebuilt): shared parameters, kept in a shared
// parameter file, and their bindings to categories.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Revit's ParameterType has many more members, such as Integer, Area and YesNo; only these
    /// three exist here, so Enum.Parse throws when a file names any other type.
    /// </summary>
    public enum ParameterType
    {
        Text,
        Number,
        Length
    }

    public abstract class Definition
    {
        public abstract string Name { get; }

        public abstract ParameterType ParameterType { get; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(Guid guid, string name, ParameterType parameterType)
        {
            GUID = guid;
            Name = name;
            ParameterType = parameterType;
        }

        public Guid GUID { get; }

        public override string Name { get; }

        public override ParameterType ParameterType { get; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public ParameterType Type { get; }
    }

    /// <summary>
    /// A shared parameter file: its groups and their definitions, written back to the file at each change.
    /// </summary>
    public class DefinitionFile
    {
        private const string Header = "# This is a Revit shared parameter file (stand-in).";

        internal DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);

            // This file uses a reduced layout: GROUP lines carry a name, and PARAM lines carry the
            // GUID, name, type and group name. Revit's shared parameter file also has META lines
            // and refers to groups by numeric ID, so the two formats do not match.
            foreach (string[] fields in File.ReadAllLines(filename).Select(line => line.Split('\t')))
            {
                if (fields[0] == "GROUP")
                {
                    Groups.Add(fields[1]);
                }
                else if (fields[0] == "PARAM")
                {
                    Groups[fields[4]].Definitions.Add(new ExternalDefinition(Guid.Parse(fields[1]), fields[2],
                        (ParameterType)Enum.Parse(typeof(ParameterType), fields[3], true)));
                }
            }
        }

        public string Filename { get; }

        public DefinitionGroups Groups { get; }

        internal void Write()
        {
            var lines = new List<string> { Header };
            lines.AddRange(Groups.Select(group => "GROUP\t" + group.Name));
            lines.AddRange(Groups.SelectMany(group => group.Definitions.Select(definition =>
                $"PARAM\t{definition.GUID}\t{definition.Name}\t{definition.ParameterType.ToString().ToUpperInvariant()}\t{group.Name}")));
            File.WriteAllLines(Filename, lines);
        }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile _file;
        private readonly List<DefinitionGroup> _groups = new List<DefinitionGroup>();

        internal DefinitionGroups(DefinitionFile file)
        {
            _file = file;
        }

        public DefinitionGroup this[string name] => _groups.FirstOrDefault(group => group.Name == name);

        public DefinitionGroup Create(string name)
        {
            if (this[name] != null)
            {
                throw new Exceptions.ArgumentException($"The group \"{name}\" already exists.");
            }

            DefinitionGroup group = Add(name);
            _file.Write();

            return group;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => _groups.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        internal DefinitionGroup Add(string name)
        {
            var group = new DefinitionGroup(_file, name);
            _groups.Add(group);

            return group;
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name)
        {
            Name = name;
            Definitions = new Definitions(file);
        }

        public string Name { get; }

        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<ExternalDefinition>
    {
        private readonly DefinitionFile _file;
        private readonly List<ExternalDefinition> _definitions = new List<ExternalDefinition>();

        internal Definitions(DefinitionFile file)
        {
            _file = file;
        }

        public Definition this[string name] => _definitions.FirstOrDefault(definition => definition.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (this[options.Name] != null)
            {
                throw new Exceptions.ArgumentException($"The parameter \"{options.Name}\" already exists in the group.");
            }

            // A new GUID is always generated here, because this stub's options carry only a name
            // and a type. Revit's options also let the caller set the GUID, visibility and
            // description.
            var definition = new ExternalDefinition(Guid.NewGuid(), options.Name, options.Type);
            Add(definition);
            _file.Write();

            return definition;
        }

        public IEnumerator<ExternalDefinition> GetEnumerator() => _definitions.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        internal void Add(ExternalDefinition definition)
        {
            _definitions.Add(definition);
        }
    }

    public class CategorySet
    {
        private readonly List<Category> _categories = new List<Category>();

        public bool Insert(Category category)
        {
            if (Contains(category))
            {
                return false;
            }

            _categories.Add(category);

            return true;
        }

        public bool Contains(Category category) => category != null && _categories.Any(held => held.Id.Equals(category.Id));
    }

    public abstract class Binding
    {
    }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories)
        {
            Categories = categories;
        }

        public CategorySet Categories { get; }
    }

    public class InstanceBinding : ElementBinding
    {
        internal InstanceBinding(CategorySet categories)
            : base(categories)
        {
        }
    }

    /// <summary>
    /// The parameter definitions bound to categories in a document, one binding a parameter name.
    /// </summary>
    public class BindingMap
    {
        private readonly Dictionary<string, (Definition definition, ElementBinding binding)> _bindings =
            new Dictionary<string, (Definition, ElementBinding)>();

        /// <returns><c>false</c> when a parameter of that name is already bound.</returns>
        public bool Insert(Definition key, Binding item)
        {
            if (_bindings.ContainsKey(key.Name))
            {
                return false;
            }

            _bindings[key.Name] = (key, (ElementBinding)item);

            return true;
        }

        internal Definition GetBoundDefinition(string name, Category category)
        {
            return _bindings.TryGetValue(name, out var bound) && bound.binding.Categories.Contains(category) ? bound.definition : null;
        }
    }
}
