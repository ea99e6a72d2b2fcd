/*
 * Stands in for the maker's small helpers: event raising, empty checks, validation over many,
 * a resettable stream reader, modal dialogs over an owner, and the help links.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Pritelio.Atlanta.MVVM;

namespace Pritelio.Atlanta.Extensions
{
    public static class AtlantaExtensions
    {
        public static void Raise(this EventHandler handler, object sender)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>True while every one is valid.</summary>
        public static IObservable<bool> AllValid(this IEnumerable<IValidatable> validatables)
        {
            return validatables.Select(v => v.IsValid).CombineLatest(all => all.All(valid => valid));
        }
    }
}

namespace Pritelio.Atlanta.Readers
{
    public class ResettableStreamReader : StreamReader
    {
        public ResettableStreamReader(Stream stream) : base(stream)
        {
        }
    }
}

namespace Pritelio.Atlanta
{
    public static class WindowExtensions
    {
        public static bool? ShowDialog(this Window window, Window owner)
        {
            window.Owner = owner;
            return window.ShowDialog();
        }
    }

    /// <summary>Shows a view modally over its owner.</summary>
    public class DialogShower
    {
        public bool? ShowDialog(Window view, Window owner)
        {
            return view.ShowDialog(owner);
        }
    }

    /// <summary>
    /// Plain stand-in: the maker's help pages can't be had, so a named link opens a placeholder
    /// address made of the plug-in's name and the link's name, with the system's handler.
    /// </summary>
    public static class WebLink
    {
        public static void Open<T>(string linkName)
        {
            Process.Start("https://example.com/help/" + Uri.EscapeDataString(typeof(T).Name) + "/" + Uri.EscapeDataString(linkName));
        }
    }
}

namespace Pritelio.Rothbury.Core
{
    public interface IFileInfo
    {
        string Name { get; }
        string Extension { get; }
        bool Exists { get; }
    }

    public interface IFileInfoFactory
    {
        IFileInfo Create(string path);
    }

    public class FileInfoFactory : IFileInfoFactory
    {
        public IFileInfo Create(string path)
        {
            return new SystemFileInfo(new FileInfo(path));
        }

        class SystemFileInfo : IFileInfo
        {
            readonly FileInfo fileInfo;

            public SystemFileInfo(FileInfo fileInfo)
            {
                this.fileInfo = fileInfo;
            }

            public string Name => fileInfo.Name;
            public string Extension => fileInfo.Extension;
            public bool Exists => fileInfo.Exists;
        }
    }
}
