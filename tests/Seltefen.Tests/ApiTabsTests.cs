using Seltefen.App.ViewModels;
using Seltefen.Core.Models;
using Xunit;

namespace Seltefen.Tests;

/// <summary>The API-backed tabs, through the program's container against the backend stand-in.</summary>
public class ApiTabsTests
{
    private static Task<StrategyModel> CreateStrategyAsync(TestProgram p, string name = "Стратегия", int dailyLimit = 50, long? resumeId = null) =>
        p.Api.CreateStrategyAsync(name, StartMode.ApplyAllNow, IntensityMode.Calm, dailyLimit, LetterMode.None, null,
            RelevanceMode.None, false, resumeId, [("https://hh.ru/search/vacancy?text=C%23", resumeId)]);

    private static async Task<ResumeModel> SyncResumeAsync(TestProgram p) =>
        (await p.Api.SyncResumesAsync([("a1b2c3", "https://hh.ru/resume/a1b2c3", "Backend-разработчик C#")]))[0];

    [Fact]
    public async Task Strategies_tab_loads_starts_stops_and_deletes_after_confirm()
    {
        await using var p = await TestProgram.StartAsync();
        await CreateStrategyAsync(p);
        var vm = p.Get<StrategiesViewModel>();

        await vm.LoadCommand.ExecuteAsync(null);
        vm.Selected = Assert.Single(vm.Items);
        await vm.StartSelectedCommand.ExecuteAsync(null);
        Assert.True(vm.Items[0].IsEnabled);
        await vm.StopSelectedCommand.ExecuteAsync(null);
        Assert.False(vm.Items[0].IsEnabled);

        p.Dialogs.ConfirmAnswer = false;
        await vm.DeleteSelectedCommand.ExecuteAsync(null);
        Assert.Single(await p.Api.ListStrategiesAsync());
        p.Dialogs.ConfirmAnswer = true;
        await vm.DeleteSelectedCommand.ExecuteAsync(null);
        Assert.Empty(vm.Items);
        Assert.Empty(await p.Api.ListStrategiesAsync());
        Assert.Null(vm.ErrorMessage);
    }

    [Fact]
    public async Task Create_strategy_loads_prices_and_creates_a_pending_order()
    {
        await using var p = await TestProgram.StartAsync();
        await SyncResumeAsync(p);
        var vm = p.Get<CreateStrategyViewModel>();
        bool? completed = null;
        vm.Completed += (_, ok) => completed = ok;

        await vm.LoadAsync(CancellationToken.None);
        Assert.Single(vm.AvailableResumes);
        Assert.NotNull(vm.SelectedFallbackResume);
        Assert.Equal([7, 14, 30], vm.AvailablePeriods.Select(x => x.Days));
        Assert.NotEqual("—", vm.SelectedPriceText);
        Assert.Null(vm.QuoteErrorMessage);

        vm.Name = "   ";
        Assert.False(vm.CreateAndPayCommand.CanExecute(null));
        vm.Name = "Дотнет";
        vm.SearchUrl = "https://hh.ru/search/vacancy?text=.NET";
        Assert.True(vm.CreateAndPayCommand.CanExecute(null));
        await vm.CreateAndPayCommand.ExecuteAsync(null);

        Assert.True(completed);
        var strategy = Assert.Single(await p.Api.ListStrategiesAsync());
        Assert.Equal("Дотнет", strategy.Name);
        Assert.Equal("https://hh.ru/search/vacancy?text=.NET", Assert.Single(strategy.Sources).Url);
        Assert.False(strategy.IsPaidAndRunning);
        var order = Assert.Single(await p.Api.ListStrategyOrdersAsync(strategy.Id));
        Assert.Equal(StrategyOrderStatus.Pending, order.Status);
        Assert.Equal(vm.AvailablePeriods[0].TotalKopecks, order.TotalKopecks);
        // The payment page opens in the system browser.
        await TestProgram.Until(() => { lock (p.Stub.Backend.Gate) return p.Stub.Backend.OpenedPayPages.Contains(order.YookassaPaymentId); }, 10);
    }

    [Fact]
    public async Task History_pages_by_fifty_and_loads_more()
    {
        await using var p = await TestProgram.StartAsync();
        var resume = await SyncResumeAsync(p);
        var strategy = await CreateStrategyAsync(p, dailyLimit: 250, resumeId: resume.Id);
        for (var i = 0; i < 60; i++)
        {
            var intent = await p.Api.IssueIntentAsync(strategy.Id, $"v{i}", resume.Id, $"Вакансия {i}", "Работодатель", $"https://hh.ru/vacancy/{i}");
            await p.Api.ConfirmAppliedAsync(intent.IntentId, i % 2 == 0 ? ApplyStatus.Applied : ApplyStatus.SkippedTest, letterUsed: i % 2 == 0);
        }
        var vm = p.Get<HistoryViewModel>();

        await vm.LoadCommand.ExecuteAsync(null);
        Assert.Equal(50, vm.Items.Count);
        Assert.Equal(60, vm.Total);
        Assert.True(vm.HasMore);
        Assert.True(vm.LoadMoreCommand.CanExecute(null));
        await vm.LoadMoreCommand.ExecuteAsync(null);
        Assert.Equal(60, vm.Items.Count);
        Assert.False(vm.HasMore);
        Assert.Equal(60, vm.Items.Select(x => x.VacancyId).Distinct().Count());
        Assert.Equal(30, vm.Items.Count(x => x.Status == ApplyStatus.SkippedTest));
    }

    [Fact]
    public async Task Subscription_has_none_and_lists_a_checkout_payment()
    {
        await using var p = await TestProgram.StartAsync();
        var vm = p.Get<SubscriptionViewModel>();
        await vm.LoadCommand.ExecuteAsync(null);
        Assert.False(vm.HasSubscription);
        Assert.True(vm.HasNoSubscription);
        Assert.Null(vm.ErrorMessage);

        var strategy = await CreateStrategyAsync(p);
        var order = await p.Api.CreateStrategyOrderAsync(strategy.Id, 30);
        var checkout = await p.Api.CheckoutOrderAsync(OrderKind.Strategy, order.Id);
        Assert.False(checkout.IsStub);
        Assert.Equal(order.TotalKopecks, checkout.AmountKopecks);

        await vm.LoadCommand.ExecuteAsync(null);
        var payment = Assert.Single(vm.Payments);
        Assert.Equal(PaymentKind.Strategy, payment.Kind);
        Assert.Equal(order.TotalKopecks, payment.AmountKopecks);
        Assert.Equal("pending", payment.Status);
        Assert.False((await p.Api.ListStrategiesAsync())[0].IsPaidAndRunning);
    }

    [Fact]
    public async Task Improve_resume_spends_one_credit_given_by_the_tests()
    {
        await using var p = await TestProgram.StartAsync();
        await SyncResumeAsync(p);
        var vm = p.Get<ImproveResumeViewModel>();
        await vm.LoadAsync(CancellationToken.None);
        Assert.Equal(0, vm.CreditsBalance);
        Assert.Equal(3, vm.AvailablePacks.Count);
        Assert.False(vm.ImproveCommand.CanExecute(null));

        p.User.Credits = 2;
        await vm.LoadAsync(CancellationToken.None);
        Assert.Equal(2, vm.CreditsBalance);
        vm.ExtraInstructions = "короче";
        await vm.ImproveCommand.ExecuteAsync(null);

        Assert.Null(vm.ErrorMessage);
        Assert.Contains("Backend-разработчик C#", vm.OriginalMd);
        Assert.Contains("короче", vm.ImprovedMd);
        Assert.Equal(1, vm.CreditsBalance);
        Assert.Equal(1, await p.Api.GetAiCreditsBalanceAsync());
    }

    [Fact]
    public async Task Calls_no_screen_reaches_answer_from_their_input()
    {
        await using var p = await TestProgram.StartAsync();
        var resume = await SyncResumeAsync(p);
        var refreshed = await p.Api.RefreshResumeAsync(resume.Id, null, ["C#", "ASP.NET"], "полный текст", "О себе");
        Assert.Equal(["C#", "ASP.NET"], refreshed.Keywords);
        Assert.Equal("Backend-разработчик C#", refreshed.Title);
        Assert.Equal("О себе", refreshed.Summary);

        var strategy = await CreateStrategyAsync(p, resumeId: resume.Id);
        var upgrade = await p.Api.UpgradeStrategyQuoteAsync(strategy.Id,
            new StrategyPricingConfig(50, IntensityMode.Ultra, RelevanceMode.None, false, LetterMode.None));
        Assert.True(upgrade.RequiresPayment);
        Assert.Equal(30, upgrade.RemainingDays);
        Assert.Equal(upgrade.NewTotalForRemainingKopecks, upgrade.ExtraKopecks);
        Assert.Empty(await p.Api.ListStrategyOrdersAsync(strategy.Id));

        Assert.True(await p.Api.CheckRelevanceAsync(strategy.Id, resume.Id, "Разработчик C#", RelevanceMode.Title, null));
        Assert.False(await p.Api.CheckRelevanceAsync(strategy.Id, resume.Id, "Повар", RelevanceMode.Title, null));
        Assert.Equal(resume.Id, await p.Api.SelectResumeAsync(strategy.Id, "Senior C# developer", null));
        Assert.Equal(0, await p.Api.SelectResumeAsync(strategy.Id, "Повар", null));

        var me = await p.Api.GetMeAsync();
        Assert.Equal("google.user@example.com", me.Email);
        Assert.Equal("Иван Петров", me.FullName);
    }

    [Fact]
    public async Task An_error_reply_reaches_the_view_model_as_its_localized_message()
    {
        await using var p = await TestProgram.StartAsync();
        var strategy = await CreateStrategyAsync(p);
        var vm = p.Get<StrategiesViewModel>();
        await vm.LoadCommand.ExecuteAsync(null);
        vm.Selected = vm.Items[0];
        await p.Api.DeleteStrategyAsync(strategy.Id);

        await vm.StartSelectedCommand.ExecuteAsync(null);
        Assert.Equal("Ресурс не найден.", vm.ErrorMessage);
    }
}
