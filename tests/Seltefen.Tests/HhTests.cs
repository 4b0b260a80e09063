using Microsoft.Extensions.Hosting;
using Seltefen.App.ViewModels;
using Seltefen.Core.Hh;
using Seltefen.Core.Models;
using Xunit;

namespace Seltefen.Tests;

/// <summary>The hh.ru jobs, in the wrapper's chromium against the hh.ru stand-in.</summary>
[Collection("hh")]
public class HhTests
{
    [Fact]
    public async Task Session_signs_in_headed_once_then_lists_and_parses_resumes_from_the_profile()
    {
        HhFixture.NewProfile();
        await using var p = (await TestProgram.StartAsync(signIn: false)).WithHh();
        var hh = p.Get<IHhSession>();

        // The empty profile is not signed in: the headed login window opens under Xvfb.
        await hh.EnsureSignedInAsync();
        Assert.Equal(1, p.Stub.Hh.Logins);
        await hh.ShutdownAsync();

        // A new launch is signed in from the profile that login set, with nobody at the window.
        p.Stub.Hh.ApproveLogins = false;
        var list = await hh.ListMyResumesAsync();
        Assert.Equal(1, p.Stub.Hh.Logins);
        Assert.Equal(["a1b2c3d4e5", "f6a7b8c9d0"], list.Select(r => r.HhResumeId));
        Assert.Equal("https://hh.ru/resume/a1b2c3d4e5", list[0].HhUrl);
        Assert.Equal("Backend-разработчик C#", list[0].Title);

        var parsed = await hh.ParseResumeAsync(list[0].HhUrl);
        Assert.Equal("a1b2c3d4e5", parsed.HhResumeId);
        Assert.Equal("Backend-разработчик C#", parsed.Title);
        Assert.Equal(["C#", ".NET", "PostgreSQL"], parsed.Keywords);
        Assert.Contains("ASP.NET Core", parsed.FullText);
        Assert.Equal("C#, .NET, PostgreSQL, Docker", parsed.SkillsBlock);
        Assert.Null((await hh.ParseResumeAsync(list[1].HhUrl)).SkillsBlock);
    }

    [Fact]
    public async Task Search_page_scrapes_cards_and_gives_none_for_an_empty_search()
    {
        await using var p = (await TestProgram.StartAsync(signIn: false)).WithHh();
        var context = await p.Get<IHhSession>().AcquireContextAsync();
        var search = p.Get<HhSearchPage>();

        var cards = await search.ScrapeAsync(context, "https://hh.ru/search/vacancy?text=.NET");
        Assert.Equal(["1002", "1004"], cards.Select(c => c.VacancyId));
        Assert.Equal("https://hh.ru/vacancy/1002?from=serp", cards[0].Url);
        Assert.Equal("Senior .NET developer", cards[0].Title);
        Assert.Equal("Технопарк", cards[0].Employer);
        Assert.Single(await search.ScrapeAsync(context, "https://hh.ru/search/vacancy?text=C%23", limit: 1));

        Assert.Empty(await search.ScrapeAsync(context, "https://hh.ru/search/vacancy?text=повар"));
    }

    [Fact]
    public async Task Responder_sorts_every_kind_of_vacancy()
    {
        await using var p = (await TestProgram.StartAsync(signIn: false)).WithHh();
        var context = await p.Get<IHhSession>().AcquireContextAsync();
        var responder = p.Get<HhResponder>();
        Task<ResponseResult> Apply(string id, string? letter = null) => responder.ApplyAsync(context, "https://hh.ru/vacancy/" + id, letter);

        var applied = await Apply("1001", "Добрый день!");
        Assert.Equal(new ResponseResult(ResponseOutcome.Applied, true, null), applied);
        Assert.Equal("Добрый день!", Assert.Single(p.Stub.Hh.Responses).Letter);
        Assert.Equal(ResponseOutcome.AlreadyApplied, (await Apply("1001")).Outcome);
        Assert.Equal(ResponseOutcome.SkippedTest, (await Apply("1003", "письмо")).Outcome);
        Assert.Equal(ResponseOutcome.SkippedRedirect, (await Apply("1004")).Outcome);
        Assert.Equal(new ResponseResult(ResponseOutcome.SkippedLetter, false, "letter required by employer"), await Apply("1005"));
        Assert.Equal(ResponseOutcome.CaptchaRequired, (await Apply("1006")).Outcome);
        // A button that never becomes clickable times out into an Error, not out of ApplyAsync.
        var timedOut = await Apply("1007");
        Assert.Equal(ResponseOutcome.Error, timedOut.Outcome);
        Assert.Contains("Timeout", timedOut.Note);
        p.Stub.Hh.DailyLimit = 1;
        Assert.Equal(ResponseOutcome.HhLimit, (await Apply("1002")).Outcome);
        Assert.Single(p.Stub.Hh.Responses);
    }

    [Fact]
    public async Task Resumes_tab_syncs_from_hh_then_hides_and_unhides()
    {
        await using var p = (await TestProgram.StartAsync()).WithHh();
        var vm = p.Get<ResumesViewModel>();

        await vm.LoadCommand.ExecuteAsync(null);
        await TestProgram.Until(() => vm.Items.Count == 2 && vm.StatusMessage is null);
        Assert.Equal(["Backend-разработчик C#", "Тимлид разработки"], vm.Items.Select(r => r.Title));
        Assert.Equal(2, (await p.Api.ListResumesAsync()).Count);

        vm.Selected = vm.Items[1];
        await vm.ToggleHiddenCommand.ExecuteAsync(null);
        Assert.True(vm.Items[1].IsHidden);
        Assert.Equal("Скрыто", vm.Items[1].StatusLabel);
        await vm.ToggleHiddenCommand.ExecuteAsync(null);
        Assert.False((await p.Api.ListResumesAsync())[1].IsHidden);
        Assert.Null(vm.ErrorMessage);
    }

    [Fact]
    public async Task Runner_applies_for_a_paid_strategy_seeds_an_only_new_one_and_leaves_an_unpaid_one()
    {
        await using var p = (await TestProgram.StartAsync()).WithHh();
        var resume = (await p.Api.SyncResumesAsync([("a1b2c3d4e5", "https://hh.ru/resume/a1b2c3d4e5", "Backend-разработчик C#")]))[0];
        async Task<long> Create(string name, StartMode mode, string text)
        {
            var s = await p.Api.CreateStrategyAsync(name, mode, IntensityMode.Ultra, 50, LetterMode.Static, "Здравствуйте!",
                RelevanceMode.None, false, resume.Id, [("https://hh.ru/search/vacancy?text=" + Uri.EscapeDataString(text), resume.Id)]);
            await p.Api.StartStrategyAsync(s.Id);
            return s.Id;
        }
        var all = await Create("Все", StartMode.ApplyAllNow, ".NET");
        var onlyNew = await Create("Новые", StartMode.OnlyNew, "C#");
        var unpaid = await Create("Неоплаченная", StartMode.ApplyAllNow, "Ведущий");
        // Paid by the tests alone: the stand-in's billing never pays.
        foreach (var s in p.User.Strategies.Where(s => s.Id != unpaid)) s.PaidUntil = DateTimeOffset.UtcNow.AddDays(30);

        await p.Host.StartAsync();
        var backend = p.User;
        await TestProgram.Until(() => backend.History.Count == 2 && backend.Strategies.Single(s => s.Id == onlyNew).SeedCompletedAt is not null, 120);
        await p.Host.StopAsync();

        var history = await p.Api.GetHistoryAsync(strategyId: all);
        Assert.Equal([("1004", ApplyStatus.SkippedRedirect, false), ("1002", ApplyStatus.Applied, true)],
            history.Items.Select(h => (h.VacancyId, h.Status, h.LetterUsed)));
        Assert.Equal("Здравствуйте!", Assert.Single(p.Stub.Hh.Responses).Letter);

        Assert.Equal(["1001", "1003", "1005", "1006"], backend.Strategies.Single(s => s.Id == onlyNew).Ignored.Order());
        Assert.Equal(0, (await p.Api.GetHistoryAsync(strategyId: onlyNew)).Total);
        var left = backend.Strategies.Single(s => s.Id == unpaid);
        Assert.Empty(left.Ignored);
        Assert.Null(left.SeedCompletedAt);
        Assert.Equal(0, (await p.Api.GetHistoryAsync(strategyId: unpaid)).Total);
    }
}
