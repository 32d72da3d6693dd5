/*
 * Builds the HTML text of the energy-savings report, choosing its layout from the license type and
 * state reported by Program.m_lh. CreateReport first caps the computer count in the shared
 * Calculations state to what the license allows, then records today's saved kilowatts, then picks
 * one of several report builders. Each builder composes a heading, a basic intro and body, and
 * optionally a detailed intro and body. It passes these to CreateWWWTemplateForReport, which joins
 * them with separators and a closing thanks message. The savings tables come from
 * GetHtmlDataAboutEcologyAndCost, which calls a kilowatt delegate for several day counts and turns
 * each result into money, trees and cars.
 */
using System;
using PrivaLio;
using AgentState = PrivaLio.AgentState;
using Utilities;
using WELVEVIK;

namespace WELVEVIK.Reporting
{
    internal class ReportCreater
    {
        /// <summary>
        /// Static, so every ReportCreater and the static helpers such as SetFormatToCost share the
        /// TaskInfo passed to the latest constructor.
        /// </summary>
        private static TaskInfo m_ti;        

        string reminderMessage = string.Empty;
        string reminderMessageAfterLicEnd = string.Empty;

        internal ReportCreater(TaskInfo ti)
        {
            m_ti = ti;
            // Calculations is initialized with the same task info and the shared scan start time
            // before any report method reads its counts or kilowatt figures.
            Calculations.Initialize(m_ti,m_scanStartTime);
        }

        /// <summary>
        /// Static copy of Calculations.computersCount taken when the type is first initialized;
        /// CalcPCcounts puts it into the free-edition reminder after the live count has been
        /// capped.
        /// </summary>
        private static int m_pcCnt = Calculations.computersCount;
        private const byte freeEditionPCsLimit = 50;
        /// <summary>
        /// Captured once on first use of the type, so all reports and the support-expiry comparison
        /// in CreateUpdateMessageforReport share one start time.
        /// </summary>
        private static readonly DateTime m_scanStartTime = DateTime.Now;

        /// <summary>
        /// Ограничивает число компьютеров согласно лицензии
        /// </summary>
        private void CalcPCcounts()
        {
            // Unknown licenses are cut to freeEditionPCsLimit computers, e.g. 80 found computers
            // become 50 and a reminder is added to the heading; standbyAction is set to Switch_on
            // in this case whether or not a cap was applied.
            var licenseType = CheckLicense();
            switch (licenseType)
            {
                case LicenseHelper.LicenseType.Unknown:
                    if (Calculations.computersCount > freeEditionPCsLimit)
                    {
                        Calculations.computersCount = freeEditionPCsLimit;
                        reminderMessage = ResourceStrings.GetString(537422552) + m_pcCnt + ResourceStrings.GetString(537422541);
                    }
                    m_ti.standbyAction = AgentState.PowerEnum.Switch_on;
                    break;
                case LicenseHelper.LicenseType.Trial:
                    // The trial limit comes from the license count text; if that text does not
                    // parse, TryParse leaves maxToScan at 0, so any positive count is cut to 0.
                    int maxToScan;
                    int.TryParse(Program.m_lh.licenseCount, out maxToScan);
                    if (Calculations.computersCount > maxToScan)
                    {
                        // The reminder quotes the count before the cap, which is why it is built
                        // before the assignment below.
                        reminderMessageAfterLicEnd = ResourceStrings.GetString(537422552) + Calculations.computersCount + ResourceStrings.GetString(537422517);
                        Calculations.computersCount = maxToScan;
                    }
                    break;
                case LicenseHelper.LicenseType.Full:
                    break;
	            case LicenseHelper.LicenseType.Enterprise:
                    break;
            }
        }

        /// <summary>
        /// Создает HTML-отчет
        /// </summary>
        /// <returns>Текст HTML-отчета</returns>
        internal string CreateReport()
        {
            // The cap must run first because the headings built below read
            // Calculations.computersCount, and it may set standbyAction, which the branches below
            // test.
            CalcPCcounts();
            Calculations.CalcAndSaveKilowattsSavedToday();
            string ret;
            // An Unknown license gives the simple report. An evaluation that has not expired gives
            // the just-expired report when GetDaysLeft is 0, otherwise one of two trial reports
            // chosen by standbyAction. A commercial license gives the expired report or one of two
            // reports chosen by standbyAction, and anything else yields an empty string.
            if (CheckLicense() == LicenseHelper.LicenseType.Unknown)
                ret = SimpleReportWithLowLicenseRestriction();
            else if(Program.m_lh.IsEval() && !Program.m_lh.IsLicenseExpired)
                if (Program.m_lh.GetDaysLeft() == 0)
                    ret = TrialJustExpiredReport();
                else
	                if (m_ti.standbyAction == AgentState.PowerEnum.Switch_on)
	                    ret = TrialReportStandbySwitchOn();
	                else ret = ReportOnWakeUpActionDisableIfTrial();
            else
                if (Program.m_lh.isCommercial)
                    if (Program.m_lh.IsLicenseExpired)
                        ret = CommercialJustExpired();
                    else
                        if (m_ti.standbyAction == AgentState.PowerEnum.Switch_on)
                            ret = CommercialReportStandby();
                        else ret = ReportOnWakeUpActionDisableIfCommercial();
                else
                    ret = string.Empty;
            return ret;
        }

        private string SimpleReportWithLowLicenseRestriction()
        {
            // The heading shows the capped count followed by reminderMessage, which stays empty
            // unless CalcPCcounts applied the free-edition cap.
            string h1 =string.Format(Properties.Resources.GetString47(), Calculations.computersCount + ResourceStrings.GetString(537422627) + reminderMessage);
            string reportBasicIntro = Properties.Resources.GetString40();
            string reportBasicBody = GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType.Unknown, Calculations.CalcKilowattsSinceNDays, true);
            string reportDetailedIntro = Properties.Resources.GetString34();
            string reportDetailedBody = GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType.Unknown, Calculations.CalcKilowattsSinceNDaysWhenNeedToCalcProfit, false);

            string ret = CreateWWWTemplateForReport(h1, reportBasicIntro, reportBasicBody, reportDetailedIntro, reportDetailedBody);
            return ret;
        }

        private string TrialJustExpiredReport()
        {
            string h1 = string.Format(Properties.Resources.GetString44(), Calculations.computersCount);
            string reportBasicIntro = Properties.Resources.GetString42();
            // The basic table uses the Enterprise layout, a single 20-day column, while the
            // detailed table uses the five-period layout followed by the cost line.
            string reportBasicBody = GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType.Enterprise, Calculations.CalcKilowattsSinceNDays, true);
            string reportDetailedIntro = Properties.Resources.GetString32();
            string reportDetailedBody = GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType.Trial, Calculations.CalcKilowattsSinceNDaysWhenNeedToCalcProfit, false);

            string ret = CreateWWWTemplateForReport(h1, reportBasicIntro, reportBasicBody, reportDetailedIntro, reportDetailedBody);
            return ret;
        }

        private string ReportOnWakeUpActionDisableIfTrial()
        {
            // The heading joins the days-left line and the computer-count line;
            // reminderMessageAfterLicEnd is non-empty only when CalcPCcounts capped a trial.
            string h1 = string.Format(Properties.Resources.GetString43(), Program.m_lh.GetDaysLicenseLeft()) + ResourceStrings.GetString(537422635) + string.Format(Properties.Resources.GetString45(), Calculations.computersCount, reminderMessageAfterLicEnd);
            string reportBasicIntro = Properties.Resources.GetString41();
            string reportBasicBody = GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType.Full, Calculations.CalcKilowattsSinceNDays, true);

            // Passing empty detailed parts makes CreateWWWTemplateForReport skip the detailed
            // intro and put a separator where the detailed body would be.
            string ret = CreateWWWTemplateForReport(h1, reportBasicIntro, reportBasicBody, string.Empty, string.Empty);
            return ret;
        }

        private string TrialReportStandbySwitchOn()
        {
            string h1 = string.Format(Properties.Resources.GetString43(), Program.m_lh.GetDaysLicenseLeft()) + ResourceStrings.GetString(537422635) + string.Format(Properties.Resources.GetString45(), Calculations.computersCount, reminderMessageAfterLicEnd);
            string reportBasicIntro = Properties.Resources.GetString41();
            string reportBasicBody = GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType.Full, Calculations.CalcKilowattsSinceNDays, true);
            string reportDetailedIntro = Properties.Resources.GetString35();
            string reportDetailedBody = GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType.Full, Calculations.CalcKilowattsSinceNDaysWhenNeedToCalcProfit, false);

            string ret = CreateWWWTemplateForReport(h1, reportBasicIntro, reportBasicBody, reportDetailedIntro, reportDetailedBody);
            return ret;
        }

        private string ReportOnWakeUpActionDisableIfCommercial()
        {
            string h1 = string.Format(Properties.Resources.GetString45(), Calculations.computersCount);
            string reportBasicIntro = Properties.Resources.GetString40();
            string reportBasicBody = GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType.Trial, Calculations.CalcKilowattsSinceNDays, true);

            string ret = CreateWWWTemplateForReport(h1, reportBasicIntro, reportBasicBody, string.Empty, string.Empty);

            return ret;
        }

        private string CommercialReportStandby()
        {
            string h1 = string.Format(Properties.Resources.GetString45(), Calculations.computersCount);
            string reportBasicIntro = Properties.Resources.GetString41();
            string reportBasicBody = GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType.Trial, Calculations.CalcKilowattsSinceNDays, true);

            string reportDetailedIntro = Properties.Resources.GetString35();
            string reportDetailedBody = GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType.Trial, Calculations.CalcKilowattsSinceNDaysWhenNeedToCalcProfit, false);

            string ret = CreateWWWTemplateForReport(h1, reportBasicIntro, reportBasicBody, reportDetailedIntro, reportDetailedBody);
            return ret;
        }

        private string CommercialJustExpired()
        {
            string h1 = Properties.Resources.GetString46();
            string reportBasicIntro = Properties.Resources.GetString40();
            string reportBasicBody = GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType.Enterprise, Calculations.CalcKilowattsSinceNDays, true);
            string reportDetailedIntro = Properties.Resources.GetString33();
            string reportDetailedBody = GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType.Trial, Calculations.CalcKilowattsSinceNDaysWhenNeedToCalcProfit, false);

            string ret = CreateWWWTemplateForReport(h1, reportBasicIntro, reportBasicBody, reportDetailedIntro, reportDetailedBody);

            return ret;
        }

        /// <summary>
        /// Returns the savings table HTML. The Enterprise layout fills one column from
        /// calcMethod(20). Every other license value uses the five-period layout, so here
        /// licenseType changes the output only when it is Enterprise.
        /// </summary>
        private string GetHtmlDataAboutEcologyAndCost(LicenseHelper.LicenseType licenseType, CalcKilowattsDelegate calcMethod, bool addTrial)
        {            
            string currencySymb = CurrencyHelper.GetSymbolByCurrencyName(m_ti.currentCurrencyName);
            string ret = string.Empty;
            if (licenseType == LicenseHelper.LicenseType.Enterprise)
            {
                ret = string.Format(Properties.Resources.GetString49(),
                    MathRoundedWithThausandsSpearator(calcMethod(20)),
                    GetEnergySavedPlusCurrencyString(Calculations.GetEnergySaved(calcMethod(20)), currencySymb),
                    Calculations.GetTreesSaved(calcMethod(20)),
                    Calculations.GetCarsTakenOffRoad(calcMethod(20)),
                    m_ti.currentCurrencyName + 's');
            }
            else
            {
                // With addTrial true, a marker string fills placeholder 20 and the same marker
                // twice fills 21; with addTrial false both are empty.
                string smallDelta = addTrial ? ResourceStrings.GetString(537422618) : string.Empty;
                // Day counts 1, 7, 30, 120 and 0 fill placeholders 0-4 as kWh, 5-9 as money, 10-14
                // as trees and 15-19 as cars, in that order. Placeholder 22 is the currency name
                // with 's' appended.
                var kWt1Day = calcMethod(1);
                var kWt7Days = calcMethod(7);
                var kWt30Days = calcMethod(30);
                var kWt120Days = calcMethod(120);
                var kWtItThisMonth = calcMethod(0);
                ret = string.Format(Properties.Resources.GetString48(), 

                    MathRoundedWithThausandsSpearator(kWt1Day), 
                    MathRoundedWithThausandsSpearator(kWt7Days), 
                    MathRoundedWithThausandsSpearator(kWt30Days), 
                    MathRoundedWithThausandsSpearator(kWt120Days), 
                    MathRoundedWithThausandsSpearator(kWtItThisMonth), 

                    //Энергия
                    GetEnergySavedPlusCurrencyString(Calculations.GetEnergySaved(kWt1Day), currencySymb),
                    GetEnergySavedPlusCurrencyString(Calculations.GetEnergySaved(kWt7Days), currencySymb),
                    GetEnergySavedPlusCurrencyString(Calculations.GetEnergySaved(kWt30Days), currencySymb),
                    GetEnergySavedPlusCurrencyString(Calculations.GetEnergySaved(kWt120Days), currencySymb),
                    GetEnergySavedPlusCurrencyString(Calculations.GetEnergySaved(kWtItThisMonth), currencySymb),
                    //Деревья
                    Calculations.GetTreesSaved(kWt1Day),
                    Calculations.GetTreesSaved(kWt7Days),
                    Calculations.GetTreesSaved(kWt30Days),
                    Calculations.GetTreesSaved(kWt120Days),
                    Calculations.GetTreesSaved(kWtItThisMonth),                        
                    //Машины
                    Calculations.GetCarsTakenOffRoad(kWt1Day),
                    Calculations.GetCarsTakenOffRoad(kWt7Days),
                    Calculations.GetCarsTakenOffRoad(kWt30Days),
                    Calculations.GetCarsTakenOffRoad(kWt120Days),
                    Calculations.GetCarsTakenOffRoad(kWtItThisMonth),
                    smallDelta,
                    smallDelta + smallDelta,
                    m_ti.currentCurrencyName + 's');
            }
            // Delegate equality compares the target method, so this holds only when the profit
            // calculation was passed in; the per-kilowatt-hour cost line is then appended after
            // the table.
            if (calcMethod == new CalcKilowattsDelegate(Calculations.CalcKilowattsSinceNDaysWhenNeedToCalcProfit))
                ret += string.Format(Properties.Resources.GetString51(),
                                     SetFormatToCost(m_ti.kilowattHourCost,
                                                     CurrencyHelper.GetSymbolByCurrencyName(
                                                         m_ti.currentCurrencyName)));
            return ret;
        }
        
        /// <summary>
        /// Concatenates eight pieces in order: the heading, a separator, the basic intro and the
        /// basic body. Then come the detailed intro preceded by a separator (only if present), the
        /// detailed body (or a separator when it is empty), a closing separator and the thanks
        /// message.
        /// </summary>
        private string CreateWWWTemplateForReport(string h1, string reportBasicIntro, string reportBasicBody,
                                             string reportDetailedIntro,
                                             string reportDetailedBody)
        {
            string repItem1 = h1;
            string repItem2 = ResourceStrings.GetString(537422635);
            string repItem3 = reportBasicIntro;
            string repItem4 = reportBasicBody;
            string repItem5 = string.IsNullOrEmpty(reportDetailedIntro) ? string.Empty : ResourceStrings.GetString(537422635) + reportDetailedIntro;
            string repItem6 = string.IsNullOrEmpty(reportDetailedBody) ? ResourceStrings.GetString(537422594) : reportDetailedBody;
            string repItem7 = ResourceStrings.GetString(537422594);
            string repItem8 = thanksMessageGenerate();
            string ret = repItem1 + repItem2 + repItem3 + repItem4 + repItem5 + repItem6 + repItem7 + repItem8;
            return ret;
        }

        private string thanksMessageGenerate()
        {
            // The thanks text is filled with Full or Free from Program.m_bFullVersion and the
            // server name from AD_Utils.GetServer.
            string nameWord = Program.m_bFullVersion ? "Full" : "Free";
            string ret = string.Format(Properties.Resources.GetString38(), nameWord, AD_Utils.GetServer());
            return ret;
        }

        private string PrivateGenerateReminderMessageBeforeExpiry()
        {
            string ret;
            // The first branch covers any expired license, and also a commercial non-evaluation
            // license that checks as Enterprise. The second covers an evaluation on its last day
            // that checks as Enterprise; otherwise there is no reminder.
            if (Program.m_lh.IsLicenseExpired ||
                (Program.m_lh.isCommercial && CheckLicense() == LicenseHelper.LicenseType.Enterprise && !Program.m_lh.IsEval()))
            {
                ret = Properties.Resources.GetString39() + ResourceStrings.GetString(537422594);
            }
            else if (Program.m_lh.IsEval() && Program.m_lh.GetDaysLeft() == 0 && CheckLicense() == LicenseHelper.LicenseType.Enterprise)
            {
                ret = string.Format(Properties.Resources.GetString44(), Calculations.computersCount);
            }
            else ret = string.Empty;
            return ret;
        }

        private LicenseHelper.LicenseType CheckLicense()
        {
            bool isCertified = false;
            return Program.m_lh.CheckAndGetLicenseType(out isCertified);
        }

        private string CreateUpdateMessageforReport()
        {
            PrivaLio.Updater up = new Updater();
            Program.FillAbout(Program.productname);
            string ret, b;
            // Support is marked expired only when the license records a support end and the scan
            // started after that moment.
            if (PrivaLio.About.licenseHelperInfo.bIsSupportExpire &&
                (m_scanStartTime > PrivaLio.About.licenseHelperInfo.licenseSupportExpired))
                up.IsSupportExpired = true;
            b = Updater.GenerateUpdateInfo(PrivaLio.About.licenseHelperInfo.productname, PrivaLio.About.productCode,
                    PrivaLio.About.version, PrivaLio.About.licenseHelperInfo.productreg);
            ret = b;
            return ret;
        }

        private string CreateReminderMessageForReport()
        {
            string ret = string.Empty;
            string r1 = PrivateGenerateReminderMessageBeforeExpiry();
            string r2 = CreateUpdateMessageforReport();
            // The reminder comes first and the update text follows with a separator. A final
            // separator is added only when something was produced: reminder "A" alone gives "A"
            // plus one separator, and update text "B" alone gives "B" plus two separators.
            if (r1!=string.Empty)
                ret = r1;
            if (r2!=string.Empty)
                ret += r2 + ResourceStrings.GetString(537422594);

            string ret1 = ret == string.Empty ? string.Empty : ret + ResourceStrings.GetString(537422594);
            return ret1;
        }

        private static string MathRoundedWithThausandsSpearator(int value)
        {
            // Every kWh figure in the tables passes through this resource format string.
            string ret = string.Format(ResourceStrings.GetString(537421924), value);
            return ret;
        }

        private static string GetEnergySavedPlusCurrencyString(double energySaved, string currencySymbol)
        {
            // Currency symbols that contain a given resource string go after the rounded amount,
            // and all others go before it.
            if (currencySymbol.Contains(ResourceStrings.GetString(537417892)))
                return string.Format(ResourceStrings.GetString(537421924), Math.Round(energySaved)) + currencySymbol;
            return currencySymbol + string.Format(ResourceStrings.GetString(537421924), Math.Round(energySaved));
        }

        /// <summary>
        /// Uses the same symbol placement rule as GetEnergySavedPlusCurrencyString. When the
        /// formatted cost ends with a given resource string, trailing '.' and '0' characters are
        /// trimmed. If that leaves nothing, as when the text is made only of those characters, the
        /// raw m_ti.kilowattHourCost is used instead.
        /// </summary>
        private static string SetFormatToCost(double cost, string currencySymbol)
        {
            string ret = string.Empty;
            if (currencySymbol.Contains(ResourceStrings.GetString(537417892)))
            {
                ret = String.Format(ResourceStrings.GetString(537421929), cost);
                if (ret.EndsWith(ResourceStrings.GetString(537417892)))
                    ret = ret.TrimEnd(new[] { '.', '0' });
                if (ret != string.Empty)
                    ret += currencySymbol;
                else ret = m_ti.kilowattHourCost + currencySymbol;
            }
            else
            {
                ret = String.Format(ResourceStrings.GetString(537421929), cost);
                if (ret.EndsWith(ResourceStrings.GetString(537417892)))
                    ret = ret.TrimEnd(new[] { '.', '0' });
                if (ret != string.Empty)
                    ret = currencySymbol + ret;
                else ret = currencySymbol + m_ti.kilowattHourCost;
            }

            return ret;
        }
    }
}
