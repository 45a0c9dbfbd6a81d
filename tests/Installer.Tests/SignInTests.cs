using System.Linq;
using Installer.Exceptions;
using Installer.Model;
using Installer.Services;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// StartView's jobs: settings and new version, sign-in by code and document or by e-mail.
    /// </summary>
    public class SignInTests
    {
        /// <summary>
        /// xUnit creates the class anew for each test, so every test gets its own service.
        /// </summary>
        private readonly AutenticacaoService autenticacao = new AutenticacaoService();

        [Fact]
        public void Validate_FindsTheCustomerWhoseDocumentMatches()
        {
            // The server compares only the digits of the document and the CNPJ, so
            // "11.222.333/0001-81" would match as well as the bare digits.
            var cliente = autenticacao.Validate(TestServer.CRM, "11222333000181", false);

            Assert.Equal("123456", cliente.CodigoCRM);
            Assert.Equal("Padaria Exemplo Ltda", cliente.Nome);
            Assert.Equal("11222333000181", cliente.Cnpj);
            Assert.False(cliente.Inadimplente);
        }

        [Fact]
        public void Validate_RefusesAnUnknownCodeAndAWrongDocument()
        {
            // An unknown code gets a 404 from the server; the exception must carry the code that
            // was asked for.
            var notFound = Assert.Throws<ClientNotFoundException>(() => autenticacao.Validate("999999", "11222333000181", false));
            Assert.Equal("999999", notFound.codigoCRM);

            // A mismatched document gets a 400 whose text must become the exception message
            // unchanged.
            var invalid = Assert.Throws<ClientInvalidException>(() => autenticacao.Validate(TestServer.CRM, "99888777000166", false));
            Assert.Equal("O documento informado não corresponde ao cliente 123456.", invalid.Message);
        }

        [Fact]
        public void Validate_InTheCloudEnvironmentNeedsNoDocument()
        {
            // The server checks a document only when the query carries one; here, in cloud mode,
            // an empty document must still validate.
            var cliente = autenticacao.Validate(TestServer.CRM_SEM_PLANO, "", true);

            Assert.Equal("Imobiliária Sem Plano", cliente.Nome);
        }

        [Fact]
        public void Passaporte_GivesTheUsersCustomersWithItsTokenAndTheyValidate()
        {
            // The server's token is the SHA-256 hex of the e-mail plus the current ticks, so it
            // changes with every login; only its presence is checked.
            var usuario = autenticacao.LoginPassaporte("ana@exemplo.com.br", "segredo123", out string token);
            Assert.False(string.IsNullOrEmpty(token));

            var todos = autenticacao.ClientesDoUsuario(usuario, token, null);
            // The user's customers must come back in this order.
            Assert.Equal(new[] { "123456", "234567" }, todos.Select(c => c.CodigoCRM));

            // RestoreBackup's re-login asks for its own customer.
            var cliente = Assert.Single(autenticacao.ClientesDoUsuario(usuario, token, "0123456"));
            Assert.Equal("Padaria Exemplo Ltda", cliente.Nome);
            // The chosen customer must carry the login token and count as logged in to Passaporte.
            Assert.Equal(token, cliente.PassaporteToken);
            Assert.True(cliente.IsLoggedPassaporte());
            // A code outside the user's subscribers must raise an exception rather than give an
            // empty list.
            Assert.Throws<SubscribersNotFoundException>(() => autenticacao.ClientesDoUsuario(usuario, token, "345678"));

            // StartView validates the chosen customer before going on.
            Assert.Equal("123456", autenticacao.Validate(cliente.CodigoCRM, cliente.Cnpj, false).CodigoCRM);
        }

        [Fact]
        public void Passaporte_RefusesAWrongPasswordAndAUserWithoutCustomers()
        {
            // The server's 401 text must become the exception message.
            var refused = Assert.Throws<APIComunicationException>(() => autenticacao.LoginPassaporte("ana@exemplo.com.br", "errada", out _));
            Assert.Equal("E-mail ou senha inválidos.", refused.Message);

            var usuario = autenticacao.LoginPassaporte("joao@exemplo.com.br", "outrasenha", out string token);
            // A user with no subscribers can still log in; only asking for that user's customers
            // fails.
            Assert.Empty(usuario.assinantes);
            Assert.Throws<SubscribersNotFoundException>(() => autenticacao.ClientesDoUsuario(usuario, token, null));
        }

        /// <summary>
        /// Three subscribers: code 123456, code 900000 and a null code. Parsing must keep only the
        /// first.
        /// </summary>
        private const string ASSINANTES = @"[
            { ""id"": 1, ""nome"": ""Padaria"", ""idExterno"": ""123456"", ""identificacao"": ""11222333000181"", ""administradorPassaporte"": true, ""inadimplenteCrm"": false },
            { ""id"": 2, ""nome"": ""Reservada"", ""idExterno"": ""900000"", ""identificacao"": ""1"", ""administradorPassaporte"": false, ""inadimplenteCrm"": false },
            { ""id"": 3, ""nome"": ""Sem código"", ""idExterno"": null, ""identificacao"": ""2"", ""administradorPassaporte"": false, ""inadimplenteCrm"": true }
        ]";

        /// <summary>
        /// Both payloads share the assertions and differ only in the shape of avatar, so both
        /// parsing paths must give the same user.
        /// </summary>
        [Theory]
        // The dynamic parser takes this one.
        [InlineData(@"{ ""idUsuario"": 7, ""chaveUsuario"": ""5b0f7c5e-3f2a-4f7e-9d51-2a8c6e1b9d40"", ""nomeUsuario"": ""Ana"", ""avatar"": ""a.png"", ""emailUsuario"": ""ana@exemplo.com.br"", ""assinantes"": " + ASSINANTES + " }")]
        // Only the JObject parser takes an avatar that is not a string.
        [InlineData(@"{ ""idUsuario"": 7, ""chaveUsuario"": ""5b0f7c5e-3f2a-4f7e-9d51-2a8c6e1b9d40"", ""nomeUsuario"": ""Ana"", ""avatar"": { ""url"": ""a.png"" }, ""emailUsuario"": ""ana@exemplo.com.br"", ""assinantes"": " + ASSINANTES + " }")]
        public void UsuarioPassaporte_LeavesOutReservedAndUncodedSubscribers(string json)
        {
            var usuario = UsuarioPassaporte.get(json);

            Assert.Equal(7, usuario.idUsuario);
            Assert.Equal("ana@exemplo.com.br", usuario.emailUsuario);
            var assinante = Assert.Single(usuario.assinantes);
            // idExterno is parsed as a number, not as text.
            Assert.Equal(123456, assinante.idExterno);
            Assert.Equal("11222333000181", assinante.identificacao);
            Assert.True(assinante.administradorPassaporte);
        }

        [Fact]
        public void GetSettings_ReadsThePublishedSettings()
        {
            // Clears values that another test may have cached, so GetSettings reads settings.json
            // from the server.
            TestServer.ResetSettings();

            var settings = SettingsService.GetSettings();

            Assert.Equal("1.0.0.0", settings.version);
            Assert.Equal("4.2.0.0", settings.minBackup);
            Assert.Equal("3.1.0", settings.minUpdater);
        }

        [Fact]
        public void GetSettings_UnreachableFallsBackToDefaultsThatAskForNothing()
        {
            TestServer.ResetSettings();

            TestServer.WithServer("http://127.0.0.1:1", () =>
            {
                var settings = SettingsService.GetSettings();

                Assert.False(Utils.VersionIsGreater(settings.version, "1.0.0.0"));
                Assert.False(Utils.VersionIsGreater(settings.minUpdater, "0.1"));
            });
            // Clears the defaults cached here so they do not reach later tests.
            TestServer.ResetSettings();
        }

        [Fact]
        public void GetSettings_ProxyAskingForAuthenticationRaisesTheBlockWarning()
        {
            TestServer.ResetSettings();

            // AnswerOnce serves a single 407 answer with Proxy-Authenticate, and GetSettings must
            // turn it into APIProxyRequiredException.
            TestServer.WithServer(TestServer.AnswerOnce("407 Proxy Authentication Required"),
                () => Assert.Throws<APIProxyRequiredException>(() => SettingsService.GetSettings()));
            TestServer.ResetSettings();
        }

        [Fact]
        public void VersionIsGreater_ComparesEachPartAsANumber()
        {
            // Parts are compared as numbers: 10 > 9 although "10" sorts before "9" as text; equal
            // versions are not greater.
            Assert.True(Utils.VersionIsGreater("1.10.0", "1.9.5"));
            Assert.False(Utils.VersionIsGreater("1.9.5", "1.10.0"));
            Assert.False(Utils.VersionIsGreater("2.0", "2.0"));
        }
    }
}
