/*
 * Lists the sections of the shell's left navigation as enum values, one member per top tab.
 */
using System.Text.Json;
using Seltefen.Core.Api;
using Seltefen.Core.Hh;
using Seltefen.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;

namespace Seltefen.App.ViewModels;

/// <summary>Top-tabs on the left nav.</summary>
public enum ShellSection
{
    Strategies,
    Resumes,
    ImproveResume,
    History,
    Subscription,
}
