// Backend stand-in: the in-memory data of the Seltefen backend (users, tokens, résumés,
// strategies, history, orders, payments, AI credits). The real backend is not public.
namespace Seltefen.Stubs;

public sealed class BackendState
{
    public readonly object Gate = new();
    /// <summary>Access-token lifetime handed out at sign-in and refresh.</summary>
    public int TokenLifetimeSeconds { get; set; } = 3600;

    public Dictionary<string, User> Users { get; } = new();
    internal Dictionary<string, (string Provider, string RedirectUri, string Email, string Name)> IssuedCodes { get; } = new();
    internal Dictionary<string, (User User, DateTimeOffset Expires)> AccessTokens { get; } = new();
    internal Dictionary<string, User> RefreshTokens { get; } = new();
    internal Dictionary<Guid, Intent> Intents { get; } = new();
    /// <summary>Payment ids whose /pay page a browser opened.</summary>
    public List<string> OpenedPayPages { get; } = new();
    private long _nextId = 1;

    internal long NextId() => _nextId++;

    public sealed class User
    {
        public required string Email { get; init; }
        public required string FullName { get; init; }
        /// <summary>AI generations left; the stand-in never adds any by itself.</summary>
        public int Credits { get; set; }
        public List<Resume> Resumes { get; } = new();
        public List<Strategy> Strategies { get; } = new();
        public List<HistoryEntry> History { get; } = new();
        public List<StrategyOrder> StrategyOrders { get; } = new();
        public List<AiPackOrder> AiPackOrders { get; } = new();
        public List<Payment> Payments { get; } = new();
    }

    public sealed class Resume
    {
        public long Id { get; init; }
        public required string HhResumeId { get; init; }
        public required string HhUrl { get; set; }
        public required string Title { get; set; }
        public string? Name { get; set; }
        public List<string> Keywords { get; set; } = new();
        public string? Summary { get; set; }
        public string? FullText { get; set; }
        public bool IsArchivedOnHh { get; set; }
        public bool IsHidden { get; set; }
        public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.UtcNow;
        public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    }

    public sealed class Strategy
    {
        public long Id { get; init; }
        public required string Name { get; init; }
        public bool IsEnabled { get; set; }
        public required string StartMode { get; init; }
        public DateTimeOffset? SeedCompletedAt { get; set; }
        public required string Intensity { get; init; }
        public int DailyLimit { get; init; }
        public required string LetterMode { get; init; }
        public string? StaticLetter { get; init; }
        public required string RelevanceMode { get; init; }
        public bool AiResumeSelect { get; init; }
        public long? FallbackResumeId { get; init; }
        /// <summary>Set only by a paid order; the stand-in's billing never pays one.</summary>
        public DateTimeOffset? PaidUntil { get; set; }
        public List<(long Id, string Url, long? ResumeId)> Sources { get; } = new();
        public HashSet<string> Ignored { get; } = new();
        public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.UtcNow;
        public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    }

    public sealed record HistoryEntry(long Id, long StrategyId, string VacancyId, string Title, string? Employer, string Url,
        string Status, long ResumeId, bool LetterUsed, DateTimeOffset AppliedAt, string? Note);

    internal sealed record Intent(User User, long StrategyId, string VacancyId, long ResumeId, string? Title, string? Employer,
        string? Url, DateTimeOffset IssuedAt);

    public sealed record StrategyOrder(long Id, long StrategyId, int PeriodDays, int BaseKopecks, int OptionsKopecks,
        int DiscountKopecks, int TotalKopecks, string Status, string PaymentId, DateTimeOffset CreatedAt);

    public sealed record AiPackOrder(long Id, int GenerationsCount, int AmountKopecks, string Status, DateTimeOffset CreatedAt);

    public sealed record Payment(long Id, string Kind, string Title, int AmountKopecks, string Status, DateTimeOffset CreatedAt);
}
