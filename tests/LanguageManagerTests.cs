/*
 * Checks how LanguageManager.Initialize picks the language: a --language=en argument translates,
 * an unknown code keeps pt-PT with the Portuguese text unchanged, and with no argument a
 * language.txt beside the program is read.
 */
using System;
using System.IO;
using JALNEVEX;
using Xunit;

namespace JALNEVEX.Tests;

public class LanguageManagerTests
{
    [Fact]
    public void LanguageArgumentEnTranslates()
    {
        LanguageManager.Initialize(new[] { "--language=en" });

        Assert.Equal("SAVE", LanguageManager.T("GUARDAR"));
    }

    [Fact]
    public void UnknownLanguageKeepsPortuguese()
    {
        LanguageManager.Initialize(new[] { "--language=fr" });

        Assert.Equal("pt-PT", LanguageManager.Language);
        Assert.Equal("GUARDAR", LanguageManager.T("GUARDAR"));
    }

    [Fact]
    public void LanguageTxtBesideTheProgramIsReadWithoutArgument()
    {
        string ficheiro = Path.Combine(AppContext.BaseDirectory, "language.txt");
        File.WriteAllText(ficheiro, "en");
        try
        {
            LanguageManager.Initialize(Array.Empty<string>());

            Assert.Equal("SAVE", LanguageManager.T("GUARDAR"));
        }
        finally
        {
            // Removed even when the assertion fails, so the file does not stay beside the program.
            File.Delete(ficheiro);
        }
    }
}
