using System;
using System.Collections.Generic;
using TextMateSharp.Grammars;
using TextMateSharp.Registry;
using System.Linq;
using System.Text.Json;
using System.IO;
using TextMateSharp.Internal.Themes.Reader;
using TextMateSharp.Themes;

namespace Veldevik.Syntax.Parsers.TextMate;

public class LanguageDefinition
{
    private Theme theme;
    private IRawTheme rawTheme;
    private IGrammar grammar;
    private Language language;
    private GrammarDefinition grammarDefinition;

    /// <summary>
    /// Initializes a new instance of the <see cref="LanguageDefinition"/> class.
    /// </summary>
    public LanguageDefinition()
    {
    }

    /// <summary>
    /// Gets theme contained in this instance.
    /// </summary>
    public Theme Theme => theme;

    /// <summary>
    /// Gets theme contained in this instance.
    /// </summary>
    public IRawTheme RawTheme => rawTheme;

    /// <summary>
    /// Gets grammar contained in this instance.
    /// </summary>
    public IGrammar Grammar => grammar;

    /// <summary>
    /// Gets language definition contained in this instance.
    /// </summary>
    public Language Language => language;

    /// <summary>
    /// Gets grammar definition contained in this instance.
    /// </summary>
    public GrammarDefinition GrammarDefinition => grammarDefinition;

    /// <summary>
    /// Gets <see cref="LanguageConfiguration"/> contained in this instance.
    /// </summary>
    public LanguageConfiguration? Configuration => language?.Configuration;

    /// <summary>
    /// Gets <see cref="LanguageSnippet"/> contained in this instance.
    /// </summary>
    public LanguageSnippets? Snippets => grammarDefinition?.LanguageSnippets;

    /// <summary>
    /// Returns a <see cref="ThemeColor"/>.
    /// </summary>
    public IDictionary<string, object>? ThemeColors =>
        rawTheme as IDictionary<string, object>;

    /// <summary>
    /// Returns brackets array from <see cref="Configuration"/>.
    /// </summary>
    public IList<string>[]? Brackets => language?.Configuration?.Brackets;

    /// <summary>
    /// Loads a theme.
    /// </summary>
    public void LoadTheme(ThemeName themeName)
    {
        RegistryOptions opts = new RegistryOptions(themeName);
        Registry registry = new Registry(opts);
        theme = registry.GetTheme();
        rawTheme = opts.GetDefaultTheme();
    }

    /// <summary>
    /// Finds a grammar for the specified file extension in the registry and loads it.
    /// </summary>
    public void LoadGrammar(string extension)
    {
        // The theme does not matter for grammar lookup, so any ThemeName serves here.
        RegistryOptions opts = new RegistryOptions(ThemeName.Dark);
        Registry registry = new Registry(opts);
        var found = opts.GetLanguageByExtension(extension);
        // A scope is looked up by language id when the extension maps to a language, and by
        // extension otherwise. If neither gives a scope, LoadGrammar gets whatever was returned.
        string scopeName = (found is not null) ?
            opts.GetScopeByLanguageId(found.Id) :
            opts.GetScopeByExtension(extension);
        grammar = registry.LoadGrammar(scopeName);
        // Language is set again even when the grammar lookup found no language, so Configuration
        // and Brackets follow the last call.
        language = opts.GetLanguageByExtension(extension);

        if (language is not null)
        {
            // The definition is matched to the language id without regard to case. It is null when
            // none has that name.
            grammarDefinition = opts.GetAvailableGrammarDefinitions()
                .Where(x => string.Compare(x.Name, language.Id, StringComparison.CurrentCultureIgnoreCase) == 0).FirstOrDefault();
        }
        else
        {
            grammarDefinition = default;
        }
    }

    /// <summary>
    /// Loads grammar from the specified path to the language configuration file.
    /// </summary>
    public bool LoadGrammarFromPath(string path)
    {
        GrammarDefinition? tempGrammar = LoadGrammarDefinitionPath(path);
        IGrammar? loadedGrammar = null;
        if (tempGrammar is not null)
        {
            // Only the first grammar that the file contributes is loaded. Its path is taken
            // relative to the folder of the definition file.
            var def = tempGrammar.Contributes.Grammars.FirstOrDefault();
            if (def is not null)
            {
                string grammarPath = Path.Combine(Path.GetDirectoryName(path)!, def.Path);
                Registry registry = new Registry(new RegistryOptions(ThemeName.Dark));
                loadedGrammar = registry.LoadGrammarFromPathSync(grammarPath, 0, null);
            }
        }

        // Fields change only when both the definition and the grammar loaded, so a failed call
        // keeps the earlier grammar. Language is never set here, so Configuration still comes from
        // LoadGrammar.
        if (loadedGrammar is not null && tempGrammar is not null)
        {
            grammar = loadedGrammar;
            grammarDefinition = tempGrammar;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Loads a theme.
    /// </summary>
    public bool LoadThemeFromPath(string path, IRegistryOptions options = null)
    {
        // Any failure, such as a missing file or bad JSON, gives false and leaves the fields as
        // they were.
        try
        {
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing.
            using (Stream stream = new FileStream(path,
                FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return LoadThemeFromStream(stream, options);
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Loads a theme.
    /// </summary>
    public bool LoadThemeFromStream(Stream stream, IRegistryOptions? options = null)
    {
        try
        {
            if (options is null)
            {
                // When no options are passed, Theme.CreateFromRawTheme gets DarkPlus registry
                // options.
                options = new RegistryOptions(ThemeName.DarkPlus);
            }

            using (var reader = new StreamReader(stream))
            {
                // rawTheme is set before the theme is built. If CreateFromRawTheme throws,
                // rawTheme holds the new data but theme keeps the old one.
                rawTheme = ThemeReader.ReadThemeSync(reader);
                theme = Theme.CreateFromRawTheme(rawTheme, options);
                return true;
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Loads a grammar from the specified path.
    /// </summary>
    protected GrammarDefinition? LoadGrammarDefinitionPath(
        string path)
    {
        // A missing file gives null. JSON errors are not caught here and reach the caller.
        if (!File.Exists(path))
            return null;

        using (Stream stream = new FileStream(path,
            FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            // Trailing commas and comments are allowed, so JSON-with-comments config files can be
            // read.
            var options = new JsonSerializerOptions()
            {
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
            };

            var def = JsonSerializer.Deserialize<GrammarDefinition>(
                stream,
                options);
            // Only the first language and first snippet file are used. Their paths are relative to
            // the definition file, and a missing file leaves the value null.
            var lang = def?.Contributes?.Languages?.FirstOrDefault();
            if (lang is not null)
            {
                var fullPath = Path.Combine(Path.GetDirectoryName(path)!,
                    lang.ConfigurationFile);
                lang.Configuration = LoadLanguageConfigurationFromPath(fullPath);
            }

            var file = def?.Contributes?.Snippets?.FirstOrDefault();
            if (file is not null)
            {
                var fullPath = Path.Combine(Path.GetDirectoryName(path)!,
                    file.Path);
                def.LanguageSnippets = LoadSnippetsFromPath(fullPath);
            }

            return def;
        }
    }

    /// <summary>
    /// Loads language configuration from the specified path.
    /// </summary>
    protected LanguageConfiguration? LoadLanguageConfigurationFromPath(string path)
    {
        if (!File.Exists(path))
            return null;

        using (Stream stream = new FileStream(path,
            FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            var options = new JsonSerializerOptions()
            {
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
            };
            var result = JsonSerializer.Deserialize<LanguageConfiguration>(
                stream,
                options);
            return result;
        }
    }

    /// <summary>
    /// Loads <see cref="LanguageSnippets"/> code snippets from the specified path.
    /// </summary>
    protected LanguageSnippets? LoadSnippetsFromPath(string path)
    {
        if (!File.Exists(path))
            return null;

        using (Stream stream = new FileStream(path,
            FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            var options = new JsonSerializerOptions()
            {
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
            };
            var result = JsonSerializer.Deserialize<LanguageSnippets>(
                stream,
                options);
            return result;
        }
    }
}
