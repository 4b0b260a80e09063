// hh.ru stand-in: the data behind the pages (signed-in browsers, the account's résumés, the
// vacancies) and every response the browser sends. hh.ru itself can't be reached here.
namespace Seltefen.Stubs;

public sealed class HhState
{
    public readonly object Gate = new();

    /// <summary>Responses hh.ru accepts per day; past it the response dialog shows the limit text.</summary>
    public int DailyLimit { get; set; } = 200;

    /// <summary>
    /// Stands for the person at the headed login window: while set, the login page submits itself.
    /// </summary>
    public bool ApproveLogins { get; set; }

    public int Logins { get; internal set; }

    public List<HhResume> Resumes { get; } =
    [
        new("a1b2c3d4e5", "Backend-разработчик C#", ["C#", ".NET", "PostgreSQL"],
            "Пять лет пишу сервисы на .NET: ASP.NET Core, EF Core, очереди сообщений.", "C#, .NET, PostgreSQL, Docker"),
        new("f6a7b8c9d0", "Тимлид разработки", ["Управление командой", "Scrum"],
            "Руковожу командой из шести разработчиков, выстраиваю процессы.", null),
    ];

    public List<HhVacancy> Vacancies { get; } =
    [
        new("1001", "Разработчик C#", "ООО Ромашка", VacancyKind.Plain),
        new("1002", "Senior .NET developer", "Технопарк", VacancyKind.Plain),
        new("1003", "Программист C# (тестовое задание)", "Цифра", VacancyKind.TestRequired),
        new("1004", "Разработчик .NET на сайте работодателя", "ВнешХолдинг", VacancyKind.ExternalRedirect),
        new("1005", "C# разработчик, письмо обязательно", "Письмо и Ко", VacancyKind.LetterRequired),
        new("1006", "Ведущий C# разработчик", "Проверка", VacancyKind.Captcha),
        new("1007", "Архивная вакансия разработчика", "Закрыто", VacancyKind.Archived),
    ];

    public List<HhResponse> Responses { get; } = new();

    public int ResponsesToday() => Responses.Count(r => r.At.UtcDateTime.Date == DateTime.UtcNow.Date);

    public sealed record HhResume(string Id, string Title, string[] Keywords, string Experience, string? Skills);

    public enum VacancyKind { Plain, TestRequired, ExternalRedirect, LetterRequired, Captcha, Archived }

    public sealed record HhVacancy(string Id, string Title, string Employer, VacancyKind Kind);

    public sealed record HhResponse(string VacancyId, string? Letter, DateTimeOffset At);
}
