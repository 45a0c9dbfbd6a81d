/*
 * Shows the installer's contract step and gates progress on the user accepting it. The constructor
 * fills a text box with a fixed Portuguese contract, and the acceptance check box turns the Next
 * button on or off. Back, Next and Close all go through the ViewModel taken from DataContext. Next
 * first waits, checking once a second, until the ViewModel holds either the customer's product
 * list (ProdutosCliente) or an error from fetching it; meanwhile a loading indicator is shown, and
 * on failure an error panel replaces it. The view only reads those two properties and never sets
 * them; its remaining buttons open a PDF copy of the contract, a help chat page and the log
 * location.
 */
using Installer.ViewModels;
using NLog;
using System.Windows;
using System.Windows.Controls;

namespace Installer.Views
{
    /// <summary>
    /// Interaction logic for ContractView.xaml
    /// </summary>
    public partial class ContractView : UserControl
    {
        /// <summary>
        /// A single logger is shared by every ContractView instance because the field is static and
        /// readonly. It is fetched once from LoggerService, keyed by this type, and is used here
        /// only to record that the contract was accepted.
        /// </summary>
        private readonly static ILogger logger = Installer.Services.LoggerService.GetLogger<ContractView>();

        /// <summary>
        /// The full contract shown in txtContrato, kept as one constant string in Portuguese. Each
        /// source line ends with \r\n so the box reproduces the line breaks exactly, and clause
        /// items are indented with four or eight spaces to show nesting. Nothing reflows or formats
        /// the text at runtime, so edits must keep those endings and indents by hand. The twelfth
        /// clause heading holds a U+200B zero-width space, which displays as nothing but is part of
        /// the text. Being const, the whole concatenation is a single constant value, so no string
        /// is built per instance.
        /// </summary>
        private const string ContractText =
            "\r\n" +
            "CONTRATADA: EMPRESA EXEMPLO SOFTWARE S/A, estabelecida na Rua\r\n" +
            "Exemplo, 100 – Centro – Cidade Exemplo – UF – CEP: 00000-000 – CNPJ:\r\n" +
            "00.000.000/0001-00.\r\n" +
            "\r\n" +
            "CONTRATANTE: Usuário que contratar a cessão temporária do direito de uso do software, de\r\n" +
            "acordo com a Nota Fiscal Emitida.\r\n" +
            "Ao aceitar este contrato a CONTRATANTE está aderindo aos termos e condições aqui\r\n" +
            "estipulados. Considera-se aceitação ao contrato: a instalação do software; uso dos serviços de\r\n" +
            "suporte/implantação/atualização de versões oferecidos pela CONTRATADA e, ainda,\r\n" +
            "pagamento de boleto bancário emitido pela CONTRATADA.\r\n" +
            "\r\n" +
            "\r\n" +
            "Cláusula Primeira: Do Objeto\r\n" +
            "    1.1 - Pelo presente contrato, compromete-se a CONTRATADA a fornecer à CONTRATANTE, nos\r\n" +
            "    termos deste instrumento e da nota fiscal emitida, o licenciamento temporário de uso\r\n" +
            "    (assinatura), de forma onerosa e não exclusiva, assim como a implantação do software, de\r\n" +
            "    acordo com as especificações da Nota Fiscal emitida.\r\n" +
            "\r\n" +
            "    1.2 - Entende-se por CESSÃO TEMPORÁRIA DO DIREITO DE USO, o ato pelo qual a\r\n" +
            "    CONTRATADA, que detém os direitos autorais do software, concede à CONTRATANTE, o direito\r\n" +
            "    de usar/acessar a versão do software contratado, por tempo determinado, enquanto perdurar a\r\n" +
            "    vigência deste contrato. Neste sentido, a CONTRATANTE possui somente o direito de\r\n" +
            "    uso/acesso ao software contratado e não de propriedade, não podendo esta transferir a\r\n" +
            "    outrem, comercializar, doar, arrendar, alienar, sublicenciar e tampouco dar o objeto\r\n" +
            "    em garantia. A interrupção do pagamento do valor mensal ajustado suspenderá imediatamente\r\n" +
            "    o direito de uso/acesso do software contratado.\r\n" +
            "\r\n" +
            "\r\n" +
            "Cláusula Segunda: Do Preço\r\n" +
            "    2.1 - A CONTRATANTE compromete-se a realizar o pagamento do valor previamente ajustado,\r\n" +
            "    de acordo com a quantidade de conexões simultâneas contratadas, em conformidade com as\r\n" +
            "    Notas Fiscais emitidas.\r\n" +
            "\r\n" +
            "    2.2 - A adição de conexões simultâneas solicitadas pela CONTRATANTE, em momento\r\n" +
            "    posterior à celebração do presente contrato, se dará mediante nova transação\r\n" +
            "    comercial celebrada junto a CONTRATADA. As licenças adicionais serão automaticamente\r\n" +
            "    incorporadas ao presente contrato, mantendo-se vigentes os termos e condições\r\n" +
            "    aqui previstos.\r\n" +
            "\r\n" +
            "\r\n" +
            "Cláusula Terceira: Da Forma de Pagamento\r\n" +
            "    3.1- O pagamento será realizado por meio de boleto bancário que a CONTRATADA enviará à\r\n" +
            "    CONTRATANTE por via eletrônica (e-mail), ao endereço de e-mail de cobrança indicado no\r\n" +
            "    cadastro da CONTRATANTE.\r\n" +
            "\r\n" +
            "    3.2- No caso da CONTRATANTE não receber o boleto bancário até 03 (três) dias antes do dia\r\n" +
            "    do vencimento, deverá emitir a 2ª via no site da CONTRATADA ou informar à CONTRATADA\r\n" +
            "    para a sua emissão, sob pena de, em não o fazendo, sujeitar-se aos efeitos do atraso\r\n" +
            "    como adiante detalhado.\r\n" +
            "\r\n" +
            "    3.3- Os valores de cessão temporária do direito de uso, licenciamento temporário de uso,\r\n" +
            "    assinatura e visitas técnicas serão reajustados a cada período de 12(doze) meses, contados da\r\n" +
            "    data do faturamento do pedido de vendas, de acordo com a variação do IGP-M ou por qualquer\r\n" +
            "    outro índice, a escolha da CONTRATADA, que venha a refletir a inflação vigente.\r\n" +
            "\r\n" +
            "    3.3.1 - Com o fim de restabelecer a relação que as partes pactuaram inicialmente entre os\r\n" +
            "    encargos e a retribuição para a justa remuneração, objetivando a manutenção do equilíbrio\r\n" +
            "    econômico-financeiro inicial do contrato, na hipótese de sobrevirem circunstâncias\r\n" +
            "    supervenientes não previstas no ato da assinatura do contrato, sobretudo em caso de aumento\r\n" +
            "    de alíquota dos tributos incidentes sobre o serviço ora contratado ou da imposição de novos\r\n" +
            "    tributos relativos a ele, o valor acrescido será repassado de imediato ao preço do serviço,\r\n" +
            "    com o que concorda o CONTRATANTE.\r\n" +
            "\r\n" +
            "    3.4- O atraso no pagamento dá à CONTRATADA o direito de suspender temporariamente,\r\n" +
            "    independente de qualquer notificação, a prestação de todos serviços contratados,\r\n" +
            "    como suporte, atualização, acesso ao software, visitas técnicas, implantação,\r\n" +
            "    integração, comunicação externa de dados, dentre outros, até que os débitos sejam\r\n" +
            "    regularizados, não isentando a CONTRATANTE do pagamento referente ao período suspenso.\r\n" +
            "\r\n" +
            "Cláusula Quarta: Das Responsabilidades Gerais das Partes\r\n" +
            "    4.1- Compete à CONTRATANTE:\r\n" +
            "\r\n" +
            "        I- Indicar profissionais que receberão os treinamentos e acompanharão a implantação, bem\r\n" +
            "        como os demais processos;\r\n" +
            "\r\n" +
            "        II- Assinar as Fichas de Visitas apresentadas pelo profissional da CONTRATADA,\r\n" +
            "        indicando dia, hora e os serviços prestados;\r\n" +
            "\r\n" +
            "        III- Manter em dia o pagamento dos serviços e produtos objeto do presente Contrato;\r\n" +
            "\r\n" +
            "        IV- Fornecer à CONTRATADA as informações e o apoio que estiverem ao seu alcance para\r\n" +
            "        auxiliá-la na prestação dos Serviços;\r\n" +
            "\r\n" +
            "        V- Permitir e facilitar o ingresso dos profissionais da CONTRATADA, devidamente\r\n" +
            "        identificados, nas instalações da CONTRATANTE, conforme as datas a ela\r\n" +
            "        informadas previamente;\r\n" +
            "\r\n" +
            "        VI- Notificar a CONTRATADA, no caso de problemas com qualquer um dos profissionais\r\n" +
            "        ou no caso de verificação de alguma irregularidade na prestação dos Serviços;\r\n" +
            "\r\n" +
            "        VII- Disponibilizar infraestrutura adequada ao funcionamento dos softwares.\r\n" +
            "        A CONTRATADA não recomenda o uso de computadores portáteis como servidores de\r\n" +
            "        dados, assim como a utilização de Rede de dados do tipo do Wi-fi, que podem causar\r\n" +
            "        instabilidade na comunicação de dados, bem como perda de performance significativa\r\n" +
            "        nos sistemas Contratados.\r\n" +
            "\r\n" +
            "        VIII- Responsabilizar-se pelo procedimento de cópia (Backup) como forma de contingência a\r\n" +
            "        possíveis falhas de hardware, invasões, alterações acidentais e outros.\r\n" +
            "\r\n" +
            "        IX- Responsabilizar-se pelo cadastramento de dados, pelas informações imputadas nos\r\n" +
            "        sistemas, configuração, operação e conferência de dados extraídos dos sistemas, de acordo\r\n" +
            "        com sua atividade, bem como pelas importações de dados, migração de dados de outros\r\n" +
            "        softwares e envio de informações aos órgãos fiscalizadores.\r\n" +
            "\r\n" +
            "    4.2 - Compete à CONTRATADA\r\n" +
            "        I- Confeccionar as Fichas de Visitas, relatando os serviços prestados na CONTRATANTE.\r\n" +
            "\r\n" +
            "        II- Prestar os serviços dentro dos padrões e procedimentos acordados no presente Contrato;\r\n" +
            "\r\n" +
            "        III- Prestar os serviços utilizando-se de mão de obra especializada, treinada e capacitada;\r\n" +
            "\r\n" +
            "        IV- Fornecer diretamente aos seus empregados as diretrizes dos trabalhos a serem\r\n" +
            "        executados, bem como fiscalizar a prestação dos SERVIÇOS;\r\n" +
            "\r\n" +
            "        V- Manter a CONTRATANTE informada sobre qualquer dificuldade e/ou irregularidade que\r\n" +
            "        possa prejudicar a execução dos serviços, de modo a permitir ações imediatas para\r\n" +
            "        regularização da situação, quando aplicável;\r\n" +
            "\r\n" +
            "        VI- Prestar à CONTRATANTE todos e quaisquer esclarecimentos e informações que julgar\r\n" +
            "        necessários para o acompanhamento da evolução dos produtos e serviços ora contratados.\r\n" +
            "\r\n" +
            "\r\n" +
            "Cláusula Quinta: Da Implantação\r\n" +
            "    5.1- A aquisição das licenças de uso dos softwares, não inclui nenhum direito relativo ao uso\r\n" +
            "    e/ou aquisição do banco de dados. É de responsabilidade da CONTRATANTE a aquisição,\r\n" +
            "    atualização, instalação e manutenção do banco de dados, com o número de licenças\r\n" +
            "    necessárias para a execução do CONTRATO, assim como a aquisição das licenças,\r\n" +
            "    atualização, instalação e manutenção necessárias do sistema operacional.\r\n" +
            "\r\n" +
            "    5.2- Em casos de extensão do horário contratado para a implantação/visita técnica,\r\n" +
            "    ultrapassando a jornada de trabalho de 8h dia ou caso a prestação de serviços ocorra aos\r\n" +
            "    sábados ou feriados, mediante autorização expressa da CONTRATADA, poderá ser cobrado um\r\n" +
            "    adicional calculado sobre o valor da hora técnica.\r\n" +
            "\r\n" +
            "    5.3- O cancelamento de visita técnica deverá ser comunicado a CONTRATADA com até 48\r\n" +
            "    (quarenta e oito) horas de antecedência da data da visita. A falta de aviso, no prazo\r\n" +
            "    estabelecido, dará a CONTRATADA o direito a cobrar pela visita.\r\n" +
            "\r\n" +
            "    5.4- A CONTRATADA não se responsabiliza por danos decorrentes de mau uso dos softwares,\r\n" +
            "    ficando desde já estabelecido que é responsabilidade da CONTRATANTE a plena observância\r\n" +
            "    aos preceitos legais, recolhimentos tributários, sobretudo a conferência de dados imputados e\r\n" +
            "    extraídos dos softwares, bem como o envio de informações aos órgãos fiscalizadores. Neste\r\n" +
            "    sentido, CONTRATANTE assume a responsabilidade por eventuais multas, autuações e\r\n" +
            "    condenações, na esfera administrativa e/ou judicial, decorrentes de condutas que ocasionem o\r\n" +
            "    descumprimento de obrigações, principais ou acessórias, de natureza tributária, trabalhista,\r\n" +
            "    previdenciária, fundiária, cível, comercial, consumerista ou de qualquer outra natureza de\r\n" +
            "    sujeição passiva da CONTRATANTE, resultantes, inclusive, de mau uso ou uso indevido dos\r\n" +
            "    softwares contratados e seus respectivos recursos.\r\n" +
            "\r\n" +
            "    5.5 - Caso a implantação/visita técnica seja realizada fora das cidades em que a CONTRATADA\r\n" +
            "    possua escritório ou mantenha Representante, ou que não tenha atendimento local dos\r\n" +
            "    softwares licenciados, as despesas de locomoção, deslocamentos, hospedagens e\r\n" +
            "    alimentação correrão por conta exclusiva do CONTRATANTE.\r\n" +
            "\r\n" +
            "\r\n" +
            "Cláusula Sexta: Do Licenciamento Temporário de Uso\r\n" +
            "    6.1- O licenciamento temporário de uso inclui atualização de versões via internet, acesso ao\r\n" +
            "    software, consultas via Chat, telefone, e-mail e acesso remoto quando autorizado pela\r\n" +
            "    CONTRATADA.\r\n" +
            "\r\n" +
            "    6.2- A comunicação externa de dados entre os sistemas, feita através da internet, é parte\r\n" +
            "    integrante do serviço de licenciamento temporário de uso. Neste sentido, somente estará\r\n" +
            "    disponível para o CONTRATANTE que esteja em dia com o pagamento das mensalidades.\r\n" +
            "\r\n" +
            "    6.3- Todo e qualquer serviço solicitado pela CONTRATANTE, que não estão expressamente\r\n" +
            "    previstos neste contrato, serão previamente analisados pela CONTRATADA e, sendo possível a\r\n" +
            "    execução, a CONTRATADA irá ajustar o preço e o prazo de execução a serem informados\r\n" +
            "    oportunamente. Caso sejam prestados serviços alheios à implantação, com autorização\r\n" +
            "    expressa da CONTRATADA, tais como suporte a hardware ou redes, cadastramento de dados a\r\n" +
            "    CONTRATADA reserva-se no direito de cobrar por eles.\r\n" +
            "\r\n" +
            "    6.4- Os softwares contratados são produtos prontos, portanto não estão sujeitos a\r\n" +
            "    customizações solicitadas por usuários/contratantes. Todavia a CONTRATADA analisará a\r\n" +
            "    viabilidade das modificações solicitadas e, sendo possível executá-las, serão desenvolvidas,\r\n" +
            "    mediante aprovação de orçamento e cronograma apresentados pela CONTRATADA, ficando\r\n" +
            "    ressalvado o direito de propriedade da CONTRATADA sobre os sistemas, suas versões,\r\n" +
            "    releases e desenvolvimentos realizados.\r\n" +
            "\r\n" +
            "    6.5- A CONTRATADA procederá às atualizações das versões dos sistemas, dentro da\r\n" +
            "    tecnologia utilizada e de acordo com os padrões necessários ao funcionamento dos\r\n" +
            "    mesmos, às quais a CONTRATANTE terá direito, mantendo em dia o pagamento do licenciamento\r\n" +
            "    temporário de uso.\r\n" +
            "\r\n" +
            "    6.6- Todos os sistemas e suas versões são de propriedade da CONTRATADA, não podendo a\r\n" +
            "    CONTRATANTE dispor dos mesmos, sob quaisquer motivos.\r\n" +
            "\r\n" +
            "    6.7- A CONTRATANTE compromete-se a utilizar os sistemas em suas instalações, indicadas no\r\n" +
            "    ato da celebração do contrato, observando a quantidade de conexões simultâneas contratadas\r\n" +
            "    para acesso ao(s) sistema(s), não estando autorizada a realizar qualquer tipo de cópia,\r\n" +
            "    modificação, engenharia reversa, reprodução, instalação em máquinas adicionais ou mesmo\r\n" +
            "    transmissão dos sistemas para outro usuário ou para outro endereço, sem autorização\r\n" +
            "    expressa da CONTRATADA, estando vedado, ainda, a sublocar ou arrendar os softwares\r\n" +
            "    contratados.\r\n" +
            "\r\n" +
            "    6.8- Sendo solicitada pela CONTRATANTE visita técnica em endereço distinto ao informado no\r\n" +
            "    ato da celebração do contrato, a CONTRATADA poderá autorizar a visita, bem como efetuar a\r\n" +
            "    cobrança adicional de deslocamento, estadia e alimentação do profissional, caso entenda\r\n" +
            "    necessário.\r\n" +
            "\r\n" +
            "    6.9- A CONTRATANTE compromete-se a utilizar o(s) sistema(s) contratado(s) em, ao menos,\r\n" +
            "    uma máquina com acesso à internet, que esteja conectada à rede, sob pena de ter o uso do\r\n" +
            "    software suspenso temporariamente, até o devido reestabelecimento do acesso à internet, de\r\n" +
            "    acordo com a política de uso estabelecida pela CONTRATADA.\r\n" +
            "\r\n" +
            "\r\n" +
            "Cláusula Sétima: Da Política de Privacidade\r\n" +
            "    7.1- A CONTRATADA irá coletar e armazenar as seguintes informações durante o uso do serviço\r\n" +
            "    pela contratante:\r\n" +
            "\r\n" +
            "    7.1.1- Informações de dados cadastrais do CONTRATANTE, como nome, razão social, CNPJ,\r\n" +
            "    número de telefone, e-mail, dentre outros.\r\n" +
            "\r\n" +
            "    7.1.2- Dados de acesso serão automaticamente registrados, contendo informações do\r\n" +
            "    dispositivo do software, como: o endereço de protocolo de internet (“IP”) do Dispositivo, nome\r\n" +
            "    da máquina, MAC Address, usuário logado, domínio da rede, registros de data e horário\r\n" +
            "    associados às transações, e outras interações com o Serviço.\r\n" +
            "\r\n" +
            "    7.2- A CONTRATADA, por meio do recurso denominado Telemetria, irá monitorar e coletar as\r\n" +
            "    seguintes informações durante a vigência deste Contrato:\r\n" +
            "\r\n" +
            "    7.2.1- Dados relativos ao uso pelos usuários dos softwares contratados, incluindo e não se\r\n" +
            "    limitando ao uso de recursos; relatórios; módulos; bem como a frequência de acessos aos\r\n" +
            "    softwares e seus recursos.\r\n" +
            "\r\n" +
            "    7.2.2- O monitoramento destes dados visa o aprimoramento dos softwares contratados,\r\n" +
            "    razão pela qual não há acesso, pela CONTRATADA, as informações contidas no banco de\r\n" +
            "    dados, neste sentido, a CONTRATADA terá acesso apenas a forma de operação e seus\r\n" +
            "    respectivos recursos.\r\n" +
            "\r\n" +
            "\r\n" +
            "Cláusula Oitava: Das Garantias\r\n" +
            "    8.1 - A CONTRATADA garante ser a única e exclusiva proprietária dos direitos autorais relativos\r\n" +
            "    aos softwares contratados, além de possuir a competência profissional necessária para a\r\n" +
            "    execução dos serviços objeto do presente Contrato, respondendo pela qualidade técnica dos\r\n" +
            "    mesmos, desde que não sofram modificações, acidentes, abusos ou utilizações inadequadas\r\n" +
            "    ou que o mau funcionamento não seja decorrente de problemas de hardware ou rede da\r\n" +
            "    CONTRATANTE.\r\n" +
            "\r\n" +
            "    8.2- As versões seguintes do sistema terão prazo de validade técnica, delimitando o período\r\n" +
            "    em que a CONTRATANTE poderá proceder a qualquer reclamação sobre as mesmas. Este prazo\r\n" +
            "    estará expresso na tela inicial e refere-se às implementações realizadas em cada versão.\r\n" +
            "\r\n" +
            "    8.3- A CONTRATADA não se responsabiliza por danos decorrentes de mau uso, por\r\n" +
            "    comprovada culpa da CONTRATANTE, ficando desde já estabelecido que é de\r\n" +
            "    responsabilidade da CONTRATANTE a conferência de dados extraídos dos sistemas.\r\n" +
            "\r\n" +
            "\r\n" +
            "Cláusula Nona: Da Confidencialidade\r\n" +
            "    9.1- Ambas as partes, através de seus administradores, prepostos, empregados e\r\n" +
            "    subcontratados (quando previamente autorizados), guardarão absoluto e completo sigilo sobre\r\n" +
            "    todas as informações fornecidas pela outra parte, independente da forma por meio do qual\r\n" +
            "    sejam divulgadas, seus termos e condições e a execução do objeto contratual.\r\n" +
            "\r\n" +
            "    9.2- As obrigações constantes na cláusula acima não serão aplicadas às informações: de\r\n" +
            "    domínio público; comprovadamente em poder da CONTRATADA, antes de sua divulgação ou\r\n" +
            "    acesso, como resultado de sua própria pesquisa ou desenvolvimento pessoal; legítima e\r\n" +
            "    legalmente recebidas de terceiros que não tenham descumprido qualquer contrato ou acordo;\r\n" +
            "    reveladas em razão de uma ordem, administrativa ou judicial, válida, somente até a\r\n" +
            "    extensão de tais ordens.\r\n" +
            "\r\n" +
            "Cláusula Décima: Da Vigência e da Rescisão do Contrato\r\n" +
            "    10.1- Este contrato terá vigência por tempo indeterminado e entrará em vigor na data do\r\n" +
            "    faturamento da transação comercial. Caso uma das partes queira rescindi-lo, deverá\r\n" +
            "    comunicar-se por escrito com a outra parte, dentro do prazo mínimo de 60 (sessenta dias), que\r\n" +
            "    corresponde ao aviso prévio de rescisão do contrato. Os débitos anteriores ao pedido de\r\n" +
            "    rescisão deverão ser quitados.\r\n" +
            "\r\n" +
            "    10.1.2- A rescisão do contrato celebrado desobrigará a CONTRATADA a continuidade da\r\n" +
            "    prestação dos serviços ora contratados. Nesta acepção, os CONTRATANTES do licenciamento\r\n" +
            "    temporário de uso deverão promover a desinstalação do sistema outrora licenciado\r\n" +
            "    temporariamente pela CONTRATADA, portanto, o eventual uso do sistema será INDEVIDO.\r\n" +
            "\r\n" +
            "    10.2- O presente contrato poderá ser rescindido sem aviso prévio, pelas partes, nos seguintes\r\n" +
            "    casos:\r\n" +
            "\r\n" +
            "        I- Por motivo de caso fortuito e/ou força maior, devidamente comprovados;\r\n" +
            "\r\n" +
            "        II- Decretação de falência, término das atividades, pedido de recuperação judicial ou extrajudicial\r\n" +
            "        ou declaração de insolvência de qualquer das Partes contratantes;\r\n" +
            "\r\n" +
            "        III – Atraso no pagamento por parte da CONTRATANTE por período superior a 90 (noventa) dias,\r\n" +
            "        sem prejuízo de todas as cobranças pelos serviços prestados.\r\n" +
            "\r\n" +
            "    10.3- A alteração no quadro societário da CONTRATANTE, por qualquer motivo, não isentará os\r\n" +
            "    novos representes legais do cumprimento das determinações estabelecidas no presente no\r\n" +
            "    decorrer de sua vigência.\r\n" +
            "\r\n" +
            "    10.4 – Caso a CONTRATANTE rescinda o presente contrato, a reativação dos serviços ora\r\n" +
            "    contratados estará condicionada a celebração de um novo contrato junto a CONTRATADA,\r\n" +
            "    situação pela qual deverá ser observada a política comercial adotada pela CONTRATADA a\r\n" +
            "    época da solicitação.\r\n" +
            "\r\n" +
            "\r\n" +
            "Cláusula Décima Primeira: Das Disposições Gerais\r\n" +
            "    11.1 - Fica ressalvado, entretanto, o direito da CONTRATADA de mencionar a CONTRATANTE e\r\n" +
            "    sua logomarca em propostas ou outros materiais de divulgação, como sendo um cliente da\r\n" +
            "    CONTRATADA, podendo ainda descrever, de maneira genérica, nesses documentos, os\r\n" +
            "    serviços objeto do presente.\r\n" +
            "\r\n" +
            "    11.2 - A CONTRATANTE declara expressamente que tem pleno conhecimento de todas as\r\n" +
            "    características, abrangência e limitações dos softwares e após ampla avaliação julgou por\r\n" +
            "    seus próprios critérios que o mesmo está de acordo com suas necessidades.\r\n" +
            "\r\n" +
            "    11.3- O não exercício de qualquer direito previsto no presente Contrato, não importará em\r\n" +
            "    renúncia, novação ou alteração contratual.\r\n" +
            "\r\n" +
            "    11.4 - O presente contrato não transfere entre as partes quaisquer direitos de propriedade\r\n" +
            "    industrial e intelectual sobre suas criações, programas de computador, marcas, invenções,\r\n" +
            "    modelos de utilidade, e outros, que eventualmente as partes tomem conhecimento em razão\r\n" +
            "    deste instrumento.\r\n" +
            "\r\n" +
            "\r\n" +
            "Cláusula Décima Segunda: Do \u200BForo\r\n" +
            "    12.1- As partes contratantes elegem o foro da comarca central de Rio de Janeiro - RJ, com\r\n" +
            "    renúncia a qualquer outro, para dirimir qualquer questão pertinente a este contrato.\r\n" +
            "\r\n" +
            "Este contrato está registrado no Cartório do Registro de Títulos e Documentos do município de\r\n" +
            "Cidade Exemplo-UF-1º Ofício.";

        /// <summary>
        /// Builds the view and fills the contract box. No DataContext is read here, so the
        /// ViewModel may be attached after construction, as long as it is in place before any
        /// button that uses it is clicked.
        /// </summary>
        public ContractView()
        {
            // InitializeComponent loads the XAML and assigns the named fields such as txtContrato,
            // btnAvancar and loading; any access to them before this call would find null.
            InitializeComponent();
            // Replaces any text the markup gave the box with the constant, once per view instance.
            txtContrato.Text = ContractText;
        }

        /// <summary>
        /// Keeps the Next button in step with the acceptance check box. It reads IsChecked itself
        /// rather than assuming the box has just become checked, so the button mirrors the box's
        /// state at the moment the handler runs.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, and the ?? true makes a null value (the indeterminate state of
            // a three-state box) enable the button just as true does. Example: true gives enabled,
            // false gives disabled, null gives enabled.
            btnAvancar.IsEnabled = chkContractAccept.IsChecked ?? true;
        }

        /// <summary>
        /// Returns to the previous installer step by asking the shared ViewModel; the view itself
        /// keeps no record of which step it is.
        /// </summary>
        private void btnVoltar_Click(object sender, RoutedEventArgs e)
        {
            // The explicit cast requires DataContext to be a ViewModel. Any other type throws
            // InvalidCastException, and a null DataContext yields null, so the next call throws
            // NullReferenceException. The same cast is repeated in each handler here that talks to
            // the ViewModel.
            ViewModel vm = (ViewModel) DataContext;
            vm.BackView();
        }

        /// <summary>
        /// Moves past the contract only once the ViewModel's ProdutosCliente is non-null. It is
        /// async void so it can await inside a WPF click handler. Each await hands control back to
        /// the dispatcher, keeping the window responsive while it waits, and each continuation
        /// resumes on the UI thread, which is why it can still touch controls after the delay.
        /// Exceptions thrown here are not returned to any caller; they surface on the dispatcher.
        /// </summary>
        private async void btnAvancar_Click(object sender, RoutedEventArgs e)
        {
            ViewModel vm = (ViewModel)DataContext;

            // Fast path: if the list is already present, the loading display and the error check
            // are both skipped and the step advances at once. A non-null list counts as ready even
            // if ProdutosClienteGetError is also set, because the error is examined only inside
            // this branch.
            if (vm.ProdutosCliente == null) 
            {
                // Hidden, unlike Collapsed, keeps the panel's layout space reserved while it is
                // invisible; it takes the contract panel out of view for the duration of the wait.
                StackContract.Visibility = Visibility.Hidden;
                // The loading indicator stays visible for the whole wait and, on success, is not
                // hidden again before NextView is called.
                loading.Visibility = Visibility.Visible;

                // Polls two ViewModel properties until one of them is set: the list on success or
                // the error on failure. Example: if the list arrives 2.5 s after the click, the
                // condition is checked at about 0, 1, 2 and 3 s and the loop ends on the fourth
                // check, so the user waits up to one extra second past the data.
                while (vm.ProdutosCliente == null && vm.ProdutosClienteGetError == null)
                {
                    // Awaiting Task.Delay yields the UI thread between checks instead of blocking
                    // it, as Thread.Sleep would, which would freeze the window. The one-second
                    // interval sets both how often the properties are read and the largest extra
                    // wait after the data arrives.
                    await System.Threading.Tasks.Task.Delay(1000);
                }

                // The error wins whenever it is set, even if the list also became non-null within
                // the same interval, because it is tested first once the loop ends.
                if (vm.ProdutosClienteGetError != null)
                {
                    // Swaps the loading indicator for the error panel. StackContract stays hidden,
                    // so the user is left facing the error panel instead of the contract.
                    loading.Visibility = Visibility.Hidden;
                    gridProdutosGetError.Visibility = Visibility.Visible;
                    // Returning here skips both the log line and NextView, so a failed fetch never
                    // records acceptance and never advances the installer from this click.
                    return;
                }
            }

            // Written on every successful advance, including the fast path, and only after the
            // wait has succeeded. The message is in Portuguese and states that the customer
            // accepted the contract terms.
            logger.Info("O cliente aceitou os termos do contrato.");
            // Hands control to the ViewModel for the next step. The view's own controls are left
            // as they are, including the visible loading indicator when the wait path was taken.
            vm.NextView();
        }

        /// <summary>
        /// Opens the PDF copy of the contract from a fixed web address; nothing compares it with
        /// ContractText.
        /// </summary>
        private void btnContract_Click(object sender, RoutedEventArgs e)
        {
            // The address is passed to Process.Start as is, with no check that it can be reached.
            // A failure to start is raised as an exception from Process.Start inside this click
            // handler.
            System.Diagnostics.Process.Start(
                "https://s3.amazonaws.com/update-center-drive.example/00-installer/contrato/contrato.pdf"
            );
        }

        /// <summary>
        /// Ends the installer from the contract step through the ViewModel's Close; no acceptance
        /// is logged on this path.
        /// </summary>
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            // Same cast precondition on DataContext as in btnVoltar_Click.
            ViewModel vm = (ViewModel) DataContext;
            vm.Close();
        }

        /// <summary>
        /// Opens the support chat page the same way the contract PDF is opened.
        /// </summary>
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            // The query string carries account and department parameters fixed in the address; the
            // view adds nothing user-specific to it.
            System.Diagnostics.Process.Start(
                "https://www.karoo.com.br/chat/#/entrada?conta=CHAT_ACCOUNT_ID&dptos%5B%5D=CHAT_DEPARTMENT_IDS"
            );
        }

        /// <summary>
        /// Opens the installer's log location in Windows Explorer.
        /// </summary>
        private void btnLog_Click(object sender, RoutedEventArgs e)
        {
            // explorer.exe is started with LoggerService.LOG_FILE_PATH as its argument, so the
            // path must be something Explorer can open. A folder opens as an Explorer window, and
            // a file is opened with its associated program.
            System.Diagnostics.Process.Start("explorer.exe", Installer.Services.LoggerService.LOG_FILE_PATH);
        }
    }
}
