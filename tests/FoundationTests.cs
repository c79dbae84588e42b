/*
 * Tests the lower layers without a device: the settings repository, persisted in a temporary
 * database file, and the result wrapping of ApiServices, run against a small HttpListener. The
 * assembly attribute turns off parallel test runs for the whole test assembly. This matters
 * because the device tests share app-wide instances such as MainViewModel.GetInstance() and
 * App.DatabaseSetUp, and the second test here binds a fixed port.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using myOrder.Domain;
using myOrder.Models;
using myOrder.Repository;
using myOrder.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace myOrder.Tests
{
    public class FoundationTests
    {
        [Fact]
        public async Task RepositoryInsertsThenUpdatesSettingsAndOptions()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var repository = new SetUpRepository(path);
            Assert.Null(await repository.GetItemSetupAppAsync(1));

            // SaveItemAsync returns 1 both for the insert (Id unset) and for the update of Id 1.
            // The reopened repository shows that the update replaced the values rather than adding
            // a row.
            Assert.Equal(1, await repository.SaveItemAsync(new SetupApp { IdLugar = 4, IntranetOrder = "h:1" }));
            Assert.Equal(1, await repository.SaveItemAsync(new SetupApp { Id = 1, IdLugar = 5, IntranetOrder = "h:2" }));
            var options = new List<SetupMain>
            {
                new SetupMain { IdOption = 1, NameOption = "A", IsVisible = true },
                new SetupMain { IdOption = 2, NameOption = "B", IsMain = true, IsVisible = true },
            };
            Assert.Equal(2, await repository.SaveListItemMainAsync(options));
            options[0].IsMain = true;
            options[1].IsMain = false;
            // Saving the same two options again updates them: the count stays 2. GetMainAsync then
            // returns option 1, since IsMain moved to it.
            Assert.Equal(2, await repository.SaveListItemMainAsync(options));

            var reopened = new SetUpRepository(path);
            var setting = await reopened.GetItemSetupAppAsync(1);
            Assert.Equal(5, setting.IdLugar);
            Assert.Equal("h:2", setting.IntranetOrder);
            Assert.Equal(2, (await reopened.GetItemsSetupMainAsync()).Count);
            Assert.Equal(1, (await reopened.GetMainAsync()).IdOption);
        }

        [Fact]
        public async Task ApiServicesGivesTheServersMessageOnFailureAndTheListOnSuccess()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:49391/");
            listener.Start();
            // The listener answers exactly three requests. A path ending in "/Ok" gets 200 with a
            // JSON list, and any other path gets 400 with a plain-text body. The fourth call comes
            // after Stop, so its connection fails.
            var serve = Task.Run(async () =>
            {
                for (var i = 0; i < 3; i++)
                {
                    var context = await listener.GetContextAsync();
                    var ok = context.Request.Url.AbsolutePath.EndsWith("/Ok");
                    context.Response.StatusCode = ok ? 200 : 400;
                    var body = Encoding.UTF8.GetBytes(ok ? "[{\"id\":7,\"name\":\"Zona\"}]" : "Habitación desconocida");
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            var api = new ApiServices();

            // The path is split differently across the arguments in these calls; each resulting
            // request path must end in "/Bad" or "/Ok" as the listener expects.
            var failed = await api.GetList<KeyValue>("http://127.0.0.1:49391", "/api/Bad", "");
            var posted = await api.PostBool("http://127.0.0.1:49391", "/api", "/Bad", new Luces { numHab = 1 });
            var listed = await api.GetList<KeyValue>("http://127.0.0.1:49391", "/api", "/Ok");
            await serve;
            listener.Stop();
            var closed = await api.GetList<KeyValue>("http://127.0.0.1:49391", "/api/Ok", "");

            Assert.False(failed.IsSuccess);
            // On a failure status, the response body becomes the message as is.
            Assert.Equal("Habitación desconocida", failed.Message);
            Assert.False(posted.IsSuccess);
            Assert.Equal("Habitación desconocida", posted.Message);
            Assert.True(listed.IsSuccess);
            Assert.Equal("Zona", ((List<KeyValue>)listed.Result).Single(x => x.id == 7).name);
            Assert.False(closed.IsSuccess);
            // A failed connection still gives a non-empty message.
            Assert.False(string.IsNullOrEmpty(closed.Message));
        }
    }
}
