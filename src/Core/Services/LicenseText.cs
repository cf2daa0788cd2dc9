/*
 * Looks up the licence screen's texts by key in the current language, with a formatting variant
 * for texts that carry {0}-style placeholders. The language starts from the saved setting and can
 * be changed at run time. Each lookup reads it again, so later calls follow a change, but texts
 * already built keep their old language.
 */
namespace DataMover.Core.Services;

/// <summary>
/// The licence screen's texts in Romanian, English and Spanish.
/// </summary>
public static class LicenseText
{
    /// <summary>ro, en or es; at first the saved choice, else Romanian.</summary>
    public static string Language { get; set; } = AppSettings.LicenseLanguage ?? "ro";

    /// <summary>
    /// Any language value other than en or es, such as fr, falls back to Romanian. An unknown key
    /// returns the key itself, so T("missing.key") gives "missing.key" and a typo shows on screen
    /// instead of throwing.
    /// </summary>
    public static string T(string key) =>
        Table.TryGetValue(key, out var text)
            ? Language switch { "en" => text.En, "es" => text.Es, _ => text.Ro }
            : key;

    /// <summary>
    /// Formats the looked-up text with string.Format, so F("offer.days", 30) gives "30 days" in
    /// English. A text with more placeholders than arguments makes string.Format throw
    /// FormatException. Extra arguments are ignored, which is also what happens for an unknown key,
    /// since the key text has no placeholders.
    /// </summary>
    public static string F(string key, params object[] args) => string.Format(T(key), args);

    /// <summary>
    /// Each entry holds the Romanian, English and Spanish texts in that order, matching the switch
    /// in T. An entry's three texts must carry the same placeholders, because F passes the same
    /// arguments to whichever one is chosen. Keys are grouped by prefix: activation, license,
    /// offers, offer, request, import and message. The index initializer sets entries one at a
    /// time, so a repeated key silently replaces the earlier text instead of failing. Callers also
    /// build texts from these keys, such as the message lines of a manual request and the name and
    /// e-mail lines of the pending contact block.
    /// </summary>
    private static readonly Dictionary<string, (string Ro, string En, string Es)> Table = new()
    {
        ["activation.title"] = ("Activare licență", "Licence activation", "Activación de licencia"),
        ["activation.machineID"] = ("ID-ul acestui calculator", "This computer's ID", "ID de este equipo"),
        ["activation.activate"] = ("Activează", "Activate", "Activar"),
        ["activation.copied"] = ("Copiat", "Copied", "Copiado"),
        ["activation.close"] = ("Închide", "Close", "Cerrar"),

        ["license.neutral.title"] = ("Nicio licență pe acest calculator", "No licence on this computer", "Ninguna licencia en este equipo"),
        ["license.neutral.body"] = ("Cereți o licență mai jos sau importați una primită.", "Ask for a licence below or import one you received.", "Solicite una licencia abajo o importe una recibida."),
        ["license.state.activeUntil"] = ("Licență activă până la {0}", "Licence active until {0}", "Licencia activa hasta el {0}"),
        ["license.state.lifetime"] = ("Licență pe viață", "Lifetime licence", "Licencia vitalicia"),
        ["license.state.confirmed"] = ("Confirmată de server.", "Confirmed by the server.", "Confirmada por el servidor."),
        ["license.state.unconfirmed"] = ("Ultima verificare online nu a primit răspuns.", "The last online check got no answer.", "La última comprobación en línea no obtuvo respuesta."),
        ["license.state.needsOnline"] = ("Licența trebuie verificată online", "The licence needs an online check", "La licencia necesita una comprobación en línea"),
        ["license.state.needsOnline.detail"] = ("Conectați-vă la internet și apăsați „Verifică online”.", "Connect to the internet and press \"Check online\".", "Conéctese a internet y pulse «Comprobar en línea»."),
        ["license.state.expired"] = ("Licența a expirat la {0}", "The licence expired on {0}", "La licencia caducó el {0}"),
        ["license.state.refused"] = ("Serverul a refuzat licența", "The server refused the licence", "El servidor rechazó la licencia"),
        ["license.state.demo"] = ("Mod demonstrativ", "Demo mode", "Modo de demostración"),
        ["license.state.demo.detail"] = ("Programul rulează cu funcții limitate.", "The program runs with limited features.", "El programa funciona con funciones limitadas."),
        ["license.checkOnline"] = ("Verifică online", "Check online", "Comprobar en línea"),
        ["license.remove"] = ("Elimină licența", "Remove licence", "Quitar licencia"),
        ["license.remove.confirm"] = ("Eliminați licența?", "Remove the licence?", "¿Quitar la licencia?"),
        ["license.remove.detail"] = ("Licența va fi eliberată și ștearsă de pe acest calculator.", "The licence will be released and removed from this computer.", "La licencia se liberará y se quitará de este equipo."),
        ["license.offline"] = ("Serverul de licențe nu răspunde. Încercați din nou mai târziu.", "The licence server does not answer. Try again later.", "El servidor de licencias no responde. Inténtelo más tarde."),
        ["license.refused"] = ("Serverul de licențe a refuzat această licență.", "The licence server refused this licence.", "El servidor de licencias rechazó esta licencia."),

        ["offers.retry"] = ("Reîncearcă", "Retry", "Reintentar"),
        ["offers.unavailable"] = ("Ofertele nu sunt disponibile.", "The offers are unavailable.", "Las ofertas no están disponibles."),
        ["offers.none"] = ("Nu există oferte acum.", "There are no offers now.", "No hay ofertas ahora."),
        ["offers.offline"] = ("Serverul de oferte nu răspunde.", "The offers server does not answer.", "El servidor de ofertas no responde."),
        ["offers.failed"] = ("Ofertele nu au putut fi citite ({0}).", "The offers could not be read ({0}).", "No se pudieron leer las ofertas ({0})."),
        ["offer.donation"] = ("Donație: {0}", "Donation: {0}", "Donación: {0}"),
        ["offer.devices"] = ("{0} calculatoare", "{0} computers", "{0} equipos"),
        ["offer.until"] = ("disponibilă până la {0}", "available until {0}", "disponible hasta el {0}"),
        ["offer.days"] = ("{0} zile", "{0} days", "{0} días"),
        ["offer.lifetime"] = ("pe viață", "lifetime", "vitalicia"),

        ["request.title"] = ("Cereți o licență", "Ask for a licence", "Solicitar una licencia"),
        ["request.explain"] = ("Alegeți o ofertă, apoi trimiteți cererea online sau prin mesaj.", "Choose an offer, then send the request online or by message.", "Elija una oferta y envíe la solicitud en línea o por mensaje."),
        ["request.step.offer"] = ("1. Alegeți oferta", "1. Choose the offer", "1. Elija la oferta"),
        ["request.step.send"] = ("2. Trimiteți cererea online", "2. Send the request online", "2. Envíe la solicitud en línea"),
        ["request.step.contact"] = ("Sau scrieți-ne", "Or write to us", "O escríbanos"),
        ["request.contact.manual"] = ("Pregătiți un mesaj și trimiteți-l pe e-mail sau WhatsApp.", "Prepare a message and send it by e-mail or WhatsApp.", "Prepare un mensaje y envíelo por correo o WhatsApp."),
        ["request.contact.same"] = ("Mesajul repetă cererea trimisă online.", "The message repeats the request sent online.", "El mensaje repite la solicitud enviada en línea."),
        ["request.noOffer"] = ("Fără ofertă anume", "No particular offer", "Sin oferta concreta"),
        ["request.prepare"] = ("Pregătește mesajul", "Prepare the message", "Preparar el mensaje"),
        ["request.freeNote"] = ("Cererea este gratuită și nu vă obligă la nimic.", "Asking is free and binds you to nothing.", "Solicitar es gratis y no le obliga a nada."),
        ["request.whatsapp"] = ("WhatsApp", "WhatsApp", "WhatsApp"),
        ["request.email"] = ("E-mail", "E-mail", "Correo"),
        ["request.emailSubject"] = ("Cerere de licență DataMover", "DataMover licence request", "Solicitud de licencia de DataMover"),
        ["request.copy"] = ("Copiază", "Copy", "Copiar"),
        ["request.userSends"] = ("Mesajul pleacă doar când îl trimiteți dumneavoastră.", "The message leaves only when you send it.", "El mensaje sale solo cuando usted lo envía."),
        ["request.name"] = ("Nume:", "Name:", "Nombre:"),
        ["request.emailField"] = ("E-mail:", "E-mail:", "Correo:"),
        ["request.emailNote"] = ("Licența vă va fi trimisă la această adresă.", "The licence will be sent to this address.", "La licencia se enviará a esta dirección."),
        ["request.summary"] = ("{0}: {1}, {2}, {3} calculatoare, pentru calculatorul {4}", "{0}: {1}, {2}, {3} computers, for computer {4}", "{0}: {1}, {2}, {3} equipos, para el equipo {4}"),
        ["request.send"] = ("Trimite cererea", "Send the request", "Enviar la solicitud"),
        ["request.sendAgain"] = ("Trimite din nou", "Send again", "Enviar de nuevo"),
        ["request.sentSummary"] = ("Cerere trimisă pentru: {0}", "Request sent for: {0}", "Solicitud enviada para: {0}"),
        ["request.state.waiting"] = ("În așteptare", "Waiting", "En espera"),
        ["request.state.rejected"] = ("Respinsă", "Rejected", "Rechazada"),
        ["request.state.approved"] = ("Aprobată", "Approved", "Aprobada"),
        ["request.check"] = ("Verifică starea", "Check the state", "Comprobar el estado"),
        ["request.discard"] = ("Renunță la cerere", "Discard the request", "Descartar la solicitud"),
        ["request.discard.note"] = ("Cererea este uitată doar pe acest calculator.", "The request is forgotten on this computer only.", "La solicitud se olvida solo en este equipo."),
        ["request.notice.sent"] = ("Cererea a fost trimisă.", "The request was sent.", "La solicitud se envió."),
        ["request.notice.offline"] = ("Serverul nu răspunde; cererea nu a fost trimisă.", "The server does not answer; the request was not sent.", "El servidor no responde; la solicitud no se envió."),
        ["request.notice.rejected"] = ("Cererea a fost respinsă.", "The request was rejected.", "La solicitud fue rechazada."),
        ["request.notice.activated"] = ("Licența a fost emisă și activată.", "The licence was issued and activated.", "La licencia se emitió y se activó."),
        ["request.notice.checkOffline"] = ("Serverul nu răspunde; starea nu a fost verificată.", "The server does not answer; the state was not checked.", "El servidor no responde; no se comprobó el estado."),
        ["request.notice.checkFailed"] = ("Starea cererii nu a putut fi citită.", "The request's state could not be read.", "No se pudo leer el estado de la solicitud."),
        ["request.error.offerGone"] = ("Oferta nu mai este disponibilă; reîncărcați ofertele.", "The offer is no longer available; reload the offers.", "La oferta ya no está disponible; recargue las ofertas."),
        ["request.error.tooMany"] = ("Prea multe cereri; încercați mai târziu.", "Too many requests; try later.", "Demasiadas solicitudes; inténtelo más tarde."),
        ["request.error.generic"] = ("Cererea nu a fost primită ({0}).", "The request was not accepted ({0}).", "La solicitud no fue aceptada ({0})."),

        ["import.title"] = ("Importați licența", "Import the licence", "Importar la licencia"),
        ["import.placeholder"] = ("Lipiți aici textul licenței primite.", "Paste the text of the licence you received here.", "Pegue aquí el texto de la licencia recibida."),
        ["import.file"] = ("Din fișier…", "From a file…", "Desde un archivo…"),
        ["import.invalid"] = ("Textul nu este o licență DataMover.", "The text is not a DataMover licence.", "El texto no es una licencia de DataMover."),

        ["message.intro"] = ("Bună ziua, doresc o licență DataMover.", "Hello, I would like a DataMover licence.", "Hola, quisiera una licencia de DataMover."),
        ["message.offer"] = ("Oferta: {0}", "Offer: {0}", "Oferta: {0}"),
        ["message.machine"] = ("ID calculator: {0}", "Computer ID: {0}", "ID del equipo: {0}"),
        ["message.version"] = ("Versiune: {0}", "Version: {0}", "Versión: {0}"),
        ["message.language"] = ("Limba: {0}", "Language: {0}", "Idioma: {0}"),
        ["message.request"] = ("Cererea: {0}", "Request: {0}", "Solicitud: {0}"),
        ["message.sendTo"] = ("Trimiteți la: {0}", "Send to: {0}", "Enviar a: {0}")
    };
}
