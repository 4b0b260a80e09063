/*
 * Immutable record pairing an intent identifier with its ExpiresIn value.
 */
using System;

namespace Seltefen.Core.Models;

public sealed record AppliedIntent(Guid IntentId, int ExpiresIn);
