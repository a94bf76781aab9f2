/*
 * Declares the table of communication objects for ControllerCore as one long run of AddComObject
 * calls inside the single method AddComObjects. Each call passes the same columns in the same
 * order: the ComObjectType name, a data type, a value type, combined ComStatusFlags, a
 * ComUnitType, an index, a subindex, a default value and an XMLCategory. Entries flagged ISARRAY,
 * and the indexed positioning block, add a final master ComObjectType, and that master is always
 * registered earlier in the list. The ALIAS entries at the end stop early and take the remaining
 * columns from AddComObject's parameter defaults.
 */
using System;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;
using LogLib;

namespace item.ControllerCore
{
    public sealed partial class ControllerCore : IControllerCore, IDisposable
    {
        #region #### Definitions ####

        #region ComObject definition

        /// <summary>
        /// Takes no input and returns nothing; its whole effect is the ordered sequence of
        /// AddComObject calls below. The calls are not sorted by index, so search by name or index
        /// when you look for an entry. The alias calls at the end pass between four and nine
        /// arguments, so AddComObject must keep defaults for its trailing unit, index, subindex,
        /// default and category parameters.
        /// </summary>
        private void AddComObjects()
        {
            //                                        Data-    Value-   StatusFlags                  Unit               Idx    Sidx Default  XMLCategory      MasterComObject
            //                        Name        Type
            //                            value   type

            AddComObject(ComObjectType.PRODNOMOTOR, typeof(Int32), typeof(Int32), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1504, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            // The product-number entries at 1504–1507 share one shape: Int32 on both sides,
            // NOTSAVEDTOIMS, no unit, subindex 0, default 0 and APPLICATIONPARAMETERS.
            // PRODNOLIMITSWITCH at 1514 keeps those flags but passes NOCATEGORY.
            AddComObject(ComObjectType.PRODNOLINEARUNIT, typeof(Int32), typeof(Int32), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1505, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.PRODNOGEARBOX, typeof(Int32), typeof(Int32), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1506, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.PRODNOTEMPSENSOR, typeof(Int32), typeof(Int32), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1507, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            // The three ILMUNAME entries at 1511–1513 pair a 32-bit integer data type with a
            // string value type. Only the first is registered with no flags; the second and third
            // add NOBACKUP and NOTSAVEDTOIMS, and they are the only entries in the table that
            // carry NOBACKUP.
            AddComObject(ComObjectType.ILMUNAME1, typeof(Int32), typeof(string), ComStatusFlags.None, ComUnitType.NONE, 1511, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.ILMUNAME2, typeof(Int32), typeof(string), ComStatusFlags.NOBACKUP | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1512, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.ILMUNAME3, typeof(Int32), typeof(string), ComStatusFlags.NOBACKUP | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1513, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.PRODNOLIMITSWITCH, typeof(Int32), typeof(Int32), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1514, 0, 0, XMLCategory.NOCATEGORY);
            // AXISTYPE and TRANSMISSIONPOSITION continue the 15xx run with plain Int32 settings,
            // no flags and no category.
            AddComObject(ComObjectType.AXISTYPE, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1515, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.TRANSMISSIONPOSITION, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1516, 0, 0, XMLCategory.NOCATEGORY);

            // Indices 15–18 here use subindex 1, so each (index, subindex) pair stays apart from
            // the Profibus entries further down that reuse 17 and 18 with subindex 4. All four
            // carry IDX. STATUSWORD and RESETCONFIGWORD are READ, REGLERFREIGABE and SETCONFIGWORD
            // are WRITE, and RESETCONFIGWORD is the one of them without DP.
            AddComObject(ComObjectType.STATUSWORD, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 15, 1, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.REGLERFREIGABE, typeof(UInt32), typeof(UInt32), ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 16, 1, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.SETCONFIGWORD, typeof(Int32), typeof(Int32), ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 17, 1, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.RESETCONFIGWORD, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX, ComUnitType.NONE, 18, 1, 0, XMLCategory.NOCATEGORY);

            // CURRENTCYCLETIME is a stored device parameter, while the cycle times at 21–23 are
            // READ and NOTSAVEDTOIMS with no category. Each pairs UInt32 data with a Double value
            // in TIME units. Every entry in the table whose unit is TIME uses UInt32 data, so keep
            // that when adding a new time.
            AddComObject(ComObjectType.CURRENTCYCLETIME, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 20, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.SPEEDCYCLETIME, typeof(UInt32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.TIME, 21, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.POSCYCLETIME, typeof(UInt32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.TIME, 22, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.INTERPOLATORCYCLETIME, typeof(UInt32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.TIME, 23, 0, 0, XMLCategory.NOCATEGORY);
            // The three factors at 24–26 follow the same speed, position, interpolator order as
            // the times at 21–23. They keep UInt32 as both data and value type, have no unit and
            // are filed as DEVICEPARAMETERS.
            AddComObject(ComObjectType.SPEEDCYCLEFACTOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 24, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.POSCYCLEFACTOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 25, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.INTERPOLATORCYCLEFACTOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 26, 0, 0, XMLCategory.DEVICEPARAMETERS);

            // The two motor current limits at 38 and 39 use the CURRENTEFF unit. The other current
            // quantities in the table, such as phase currents, torque set points and comparison
            // thresholds, use CURRENT, so pick the unit per entry when adding a current.
            AddComObject(ComObjectType.MOTORMAXCURRENT, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.CURRENTEFF, 38, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.MOTORNOMINALCURRENT, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.CURRENTEFF, 39, 0, 0, XMLCategory.DEVICEPARAMETERS);

            // Current-loop tuning at 44 and 45 is a GAIN followed by a TIME under
            // CONTROLLERPARAMETERS. The speed loop repeats that gain-then-time pair at 104 and
            // 105. CURRENTGAIN takes UInt32 data, while SPEEDCONTROLGAIN takes Int32.
            AddComObject(ComObjectType.CURRENTGAIN, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.GAIN, 44, 0, 0, XMLCategory.CONTROLLERPARAMETERS);
            AddComObject(ComObjectType.CURRENTTIME, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 45, 0, 0, XMLCategory.CONTROLLERPARAMETERS);
            // The only entries in the table with the SIGNALS category are the five at 46, 47, 52,
            // 53 and 54. They mix a GAIN, two TIME filters and two CURRENT values.
            AddComObject(ComObjectType.BLINDSTROMGAIN, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.GAIN, 46, 0, 0, XMLCategory.SIGNALS);
            AddComObject(ComObjectType.BLINDSTROMTIMECONSTANT, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 47, 0, 0, XMLCategory.SIGNALS);
            AddComObject(ComObjectType.VERGLEICHSMOMENTFILTERZEIT, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 52, 0, 0, XMLCategory.SIGNALS);
            // The comparison torque and its window are signed Int32 values shown as Double in
            // CURRENT units. The filter time for the same comparison at 52 is UInt32, like every
            // other TIME entry.
            AddComObject(ComObjectType.VERGLEICHSMOMENT, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.CURRENT, 53, 0, 0, XMLCategory.SIGNALS);
            AddComObject(ComObjectType.VERGLEICHSMOMENTFENSTER, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.CURRENT, 54, 0, 0, XMLCategory.SIGNALS);
            AddComObject(ComObjectType.BLINDSTROMSOLLWERT, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.CURRENT, 57, 0, 0, XMLCategory.NOCATEGORY);
            // The live current readings at 58, 59, 61 and 69, and the power reading at 70, are
            // READ and NOTSAVEDTOIMS with NOCATEGORY. WIRKLEISTUNGACTUAL is the only entry in the
            // table in POWER units.
            AddComObject(ComObjectType.PHASENSTROMU, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.CURRENT, 58, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.PHASENSTROMV, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.CURRENT, 59, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.BLINDSTROMACTUAL, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.CURRENT, 61, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.CURRENTACTUAL, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.CURRENT, 69, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.WIRKLEISTUNGACTUAL, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POWER, 70, 0, 0, XMLCategory.NOCATEGORY);
            // I2TTIME is a stored TIME setting in DEVICEPARAMETERS. The readings at 74 and 75,
            // like I2TPFC and I2TBREMSCHOPPER at 297 and 298, are READ-only Int32 values shown as
            // PERCENT.
            AddComObject(ComObjectType.I2TTIME, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 73, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.I2TENDSTUFE, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.PERCENT, 74, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.I2TMOTOR, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.PERCENT, 75, 0, 0, XMLCategory.NOCATEGORY);
            // MOTIDISTATUS is a read-only Int32 with no unit and no category. MOTIDWSTATUS at 489
            // is registered with exactly the same types, flags and category.
            AddComObject(ComObjectType.MOTIDISTATUS, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 81, 0, 0, XMLCategory.NOCATEGORY);

            // SPEEDCONTROLBITS keeps Int32 on both sides with no unit and is filed as
            // APPLICATIONPARAMETERS. The gain and time entries around it are filed as
            // CONTROLLERPARAMETERS.
            AddComObject(ComObjectType.SPEEDCONTROLBITS, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 96, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.SPEEDCONTROLGAIN, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.GAIN, 104, 0, 0, XMLCategory.CONTROLLERPARAMETERS);
            AddComObject(ComObjectType.SPEEDCONTROLTIME, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 105, 0, 0, XMLCategory.CONTROLLERPARAMETERS);
            AddComObject(ComObjectType.DREHZAHLSCHLEPPFEHLER, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.SPEED, 111, 0, 0, XMLCategory.NOCATEGORY);
            // The positive and negative speed limits at 120 and 121 are signed Int32 values in
            // SPEED units under SAFETYPARAMETERS. Both directions are stored as separate entries
            // rather than as one magnitude.
            AddComObject(ComObjectType.DREHZAHLGRENZEPOSITIV, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 120, 0, 0, XMLCategory.SAFETYPARAMETERS);
            AddComObject(ComObjectType.DREHZAHLGRENZENEGATIV, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 121, 0, 0, XMLCategory.SAFETYPARAMETERS);
            // EINRICHTDREHZAHL at 122 uses PERCENT units, unlike the SPEED-unit entries around it,
            // and passes NOCATEGORY.
            AddComObject(ComObjectType.EINRICHTDREHZAHL, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.PERCENT, 122, 0, 0, XMLCategory.NOCATEGORY);
            // The speed comparison group at 130–133 is three signed SPEED values and one UInt32
            // filter time, all stored with no flags and NOCATEGORY.
            AddComObject(ComObjectType.VERGLEICHSDREHZAHL, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 130, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VERGLEICHSDREHZAHLFENSTER, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 131, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VERGLEICHSDREHZAHLFILTERZEIT, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 132, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VERGLEICHSDREHZAHLSCHWELLWERT, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 133, 0, 0, XMLCategory.NOCATEGORY);

            // The position controller entries at 146 and 152–157 are all CONTROLLERPARAMETERS. The
            // gain is GAIN, the two speeds are SPEED, and the dead ranges are split into H and L
            // halves.
            AddComObject(ComObjectType.POSCONTROLGAIN, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.GAIN, 146, 0, 0, XMLCategory.CONTROLLERPARAMETERS);
            AddComObject(ComObjectType.POSCONTROLPOSSPEED, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 152, 0, 0, XMLCategory.CONTROLLERPARAMETERS);
            AddComObject(ComObjectType.POSCONTROLNEGSPEED, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 153, 0, 0, XMLCategory.CONTROLLERPARAMETERS);
            // Each dead range is split across two consecutive indices. The H half is a signed
            // Int32 in POSH units, and the L half is a UInt32 in POSL units flagged NOTSAVEDTOIMS.
            // Every POSH/POSL pair in the table follows the same rule, from 154/155 through
            // 1336/1337, the indexed 1428/1429 and 2020/2021: H at index n, registered first, and
            // L at n + 1.
            AddComObject(ComObjectType.POSCONTROLDEADRANGEPOSH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 154, 0, 0, XMLCategory.CONTROLLERPARAMETERS);
            AddComObject(ComObjectType.POSCONTROLDEADRANGEPOSL, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 155, 0, 0, XMLCategory.CONTROLLERPARAMETERS);
            AddComObject(ComObjectType.POSCONTROLDEADRANGENEGH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 156, 0, 0, XMLCategory.CONTROLLERPARAMETERS);
            AddComObject(ComObjectType.POSCONTROLDEADRANGENEGL, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 157, 0, 0, XMLCategory.CONTROLLERPARAMETERS);

            // DREHZAHLSCHLEPPFEHLERFILTERED at 168 is a read-only Int32 shown as Double, with POS
            // units and NOCATEGORY.
            AddComObject(ComObjectType.DREHZAHLSCHLEPPFEHLERFILTERED, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POS, 168, 0, 0, XMLCategory.NOCATEGORY);
            // The following-error comparison at 172–176 and the target comparison at 179–183 share
            // one layout: a negative H/L pair, a positive H/L pair, then a UInt32 filter time.
            // None of them has a category.
            AddComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERNEGH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 172, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERNEGL, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 173, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERPOSH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 174, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERPOSL, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 175, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VERGLEICHSSCHLEPPFEHLERFILTERZEIT, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 176, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VERGLEICHSZIELNEGH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 179, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VERGLEICHSZIELNEGL, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 180, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VERGLEICHSZIELPOSH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 181, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VERGLEICHSZIELPOSL, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 182, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VERGLEICHSZIELFILTERZEIT, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 183, 0, 0, XMLCategory.NOCATEGORY);
            // SCHLEPPFEHLERGRENZE is another H/L split at 184/185. Both halves pass
            // SAFETYPARAMETERS, so the L half, though NOTSAVEDTOIMS, is still given the same
            // category as its H half.
            AddComObject(ComObjectType.SCHLEPPFEHLERGRENZEH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 184, 0, 0, XMLCategory.SAFETYPARAMETERS);
            AddComObject(ComObjectType.SCHLEPPFEHLERGRENZEL, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 185, 0, 0, XMLCategory.SAFETYPARAMETERS);

            // POSTRIGGERCONTROL at 192 is a plain Int32 setting with no flags and no category.
            AddComObject(ComObjectType.POSTRIGGERCONTROL, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 192, 0, 0, XMLCategory.NOCATEGORY);
            // POSTRIGGERINDEX and ROTORTRIGGERINDEX are the masters named by the four trigger-edge
            // entries below. Both are READ, IDX and DP with UInt32 on both sides, and unlike most
            // READ entries they do not carry NOTSAVEDTOIMS.
            AddComObject(ComObjectType.POSTRIGGERINDEX, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 194, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.ROTORTRIGGERINDEX, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 195, 0, 0, XMLCategory.NOCATEGORY);

            // Each trigger-edge entry is IDX and ISARRAY and passes its master as the last
            // argument. The position pair at 196/197 uses POS units with POSTRIGGERINDEX, and the
            // rotor pair at 198/199 uses ROTORANGLE with ROTORTRIGGERINDEX. Every ISARRAY entry in
            // the table passes a master this way, and that master is registered earlier in the
            // list.
            AddComObject(ComObjectType.POSTRIGGERLEFT, typeof(Int32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.ISARRAY, ComUnitType.POS, 196, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.POSTRIGGERINDEX);
            AddComObject(ComObjectType.POSTRIGGERRIGHT, typeof(Int32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.ISARRAY, ComUnitType.POS, 197, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.POSTRIGGERINDEX);
            AddComObject(ComObjectType.ROTORTRIGGERLEFT, typeof(Int32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.ISARRAY, ComUnitType.ROTORANGLE, 198, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.ROTORTRIGGERINDEX);
            AddComObject(ComObjectType.ROTORTRIGGERRIGHT, typeof(Int32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.ISARRAY, ComUnitType.ROTORANGLE, 199, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.ROTORTRIGGERINDEX);

            // PFCOPERATION and BREMSWIDERSTAND at 244 and 245 are plain Int32 device settings. The
            // voltage thresholds at 256 and 257 are signed Int32 values shown as Double in VOLT
            // units.
            AddComObject(ComObjectType.PFCOPERATION, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 244, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.BREMSWIDERSTAND, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 245, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.OVERVOLTAGE, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.VOLT, 256, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.UNDERVOLTAGE, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.VOLT, 257, 0, 0, XMLCategory.DEVICEPARAMETERS);

            AddComObject(ComObjectType.I2TPFC, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.PERCENT, 297, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.I2TBREMSCHOPPER, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.PERCENT, 298, 0, 0, XMLCategory.NOCATEGORY);

            // Each selection matrix, at 308 for torque and 316 for speed, is NOTSAVEDTOIMS, while
            // its three selectors are stored normally, all under IOCONFIGURATION. The selector
            // indices are neither contiguous nor in letter order: torque B, A and C sit at 310,
            // 312 and 314, and speed A, B and C at 317, 321 and 322. Look an index up here rather
            // than deriving it from the letter.
            AddComObject(ComObjectType.TORQUESELECTIONMATRIX, typeof(Int32), typeof(Int32), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 308, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.TORQUESELECTORB, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 310, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.TORQUESELECTORA, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 312, 0, 0, XMLCategory.IOCONFIGURATION);
            // REFMUX10 at 313 sits between the torque selectors and is the only entry in the
            // 308–334 run that passes NOCATEGORY instead of IOCONFIGURATION.
            AddComObject(ComObjectType.REFMUX10, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 313, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.TORQUESELECTORC, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 314, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.SPEEDSELECTIONMATRIX, typeof(Int32), typeof(Int32), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 316, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.SPEEDSELECTORA, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 317, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.SPEEDSELECTORB, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 321, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.SPEEDSELECTORC, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 322, 0, 0, XMLCategory.IOCONFIGURATION);
            // Analog-input scaling gives one speed scale per input at 326–328 in SPEED units and
            // one torque scale per input at 332–334 in CURRENT units, for AIN0, AIN1 and AIN2 in
            // turn. Only AIN0 also has a position scale, POSITIONSCALEAIN0 at 392.
            AddComObject(ComObjectType.SPEEDSCALEAIN0, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 326, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.SPEEDSCALEAIN1, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 327, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.SPEEDSCALEAIN2, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 328, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.TORQUESCALEAIN0, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.CURRENT, 332, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.TORQUESCALEAIN1, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.CURRENT, 333, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.TORQUESCALEAIN2, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.CURRENT, 334, 0, 0, XMLCategory.IOCONFIGURATION);
            // Two speed units appear in the table. SPEEDRPM is used by the set point at 338, its
            // filtered reading at 378, the SPEEDRPM entry and the DREHZAHL and DREHZAHLGRENZE
            // aliases. SPEED is used by the numbered limits, the comparisons and SPEEDACTUAL.
            AddComObject(ComObjectType.DREHZAHLSOLLWERT, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEEDRPM, 338, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.DREHMOMENTSOLLWERT, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.CURRENT, 344, 0, 0, XMLCategory.NOCATEGORY);
            // The eight ramp entries at 350–357 are consecutive. Speed acceleration and
            // deceleration, first positive and then negative, take 350–353 in ACCEL units, and the
            // same four for torque take 354–357 in TORQUECHANGE units. These are the only entries
            // in the table with the RAMPPARAMETERS category.
            AddComObject(ComObjectType.DREHZAHLACCELPOS, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.ACCEL, 350, 0, 0, XMLCategory.RAMPPARAMETERS);
            AddComObject(ComObjectType.DREHZAHLDECELPOS, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.ACCEL, 351, 0, 0, XMLCategory.RAMPPARAMETERS);
            AddComObject(ComObjectType.DREHZAHLACCELNEG, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.ACCEL, 352, 0, 0, XMLCategory.RAMPPARAMETERS);
            AddComObject(ComObjectType.DREHZAHLDECELNEG, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.ACCEL, 353, 0, 0, XMLCategory.RAMPPARAMETERS);
            AddComObject(ComObjectType.TORQUEACCELPOS, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.TORQUECHANGE, 354, 0, 0, XMLCategory.RAMPPARAMETERS);
            AddComObject(ComObjectType.TORQUEDECELPOS, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.TORQUECHANGE, 355, 0, 0, XMLCategory.RAMPPARAMETERS);
            AddComObject(ComObjectType.TORQUEACCELNEG, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.TORQUECHANGE, 356, 0, 0, XMLCategory.RAMPPARAMETERS);
            AddComObject(ComObjectType.TORQUEDECELNEG, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.TORQUECHANGE, 357, 0, 0, XMLCategory.RAMPPARAMETERS);
            // The two deceleration limits at 358 and 359 are ACCEL values and DURCHDREHSCHUTZ at
            // 362 is a SPEED value. All three are filed under SAFETYPARAMETERS.
            AddComObject(ComObjectType.HWENDSWITCHDECEL, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.ACCEL, 358, 0, 0, XMLCategory.SAFETYPARAMETERS);
            AddComObject(ComObjectType.NOTHALTDECEL, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.ACCEL, 359, 0, 0, XMLCategory.SAFETYPARAMETERS);
            AddComObject(ComObjectType.DURCHDREHSCHUTZ, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 362, 0, 0, XMLCategory.SAFETYPARAMETERS);
            // SPEEDACTUALFILTER is a UInt32 TIME under CONTROLLERPARAMETERS, in keeping with the
            // rule that every TIME entry uses UInt32 data.
            AddComObject(ComObjectType.SPEEDACTUALFILTER, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 364, 0, 0, XMLCategory.CONTROLLERPARAMETERS);
            // SPEEDACTUAL at 377 is READ, IDX and DP in SPEED units. SPEEDRPM, registered much
            // later, reuses index 377 with subindex 0 in SPEEDRPM units and without IDX, so two
            // enum names lead to the same index and subindex with different units.
            AddComObject(ComObjectType.SPEEDACTUAL, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.SPEED, 377, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.DREHZAHLSOLLWERTFILTERED, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.SPEEDRPM, 378, 0, 0, XMLCategory.NOCATEGORY);

            // RESOLVER_SELECTION_ACTUALPOSITION keeps UInt32 on both sides with no unit, like the
            // other RESOLVER_ settings in DEVICEPARAMETERS.
            AddComObject(ComObjectType.RESOLVER_SELECTION_ACTUALPOSITION, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 389, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.POSITIONSCALEAIN0, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POS, 392, 0, 0, XMLCategory.IOCONFIGURATION);

            // TIMECONSTANTSYNCHRONFILTER is a CONTROLLERPARAMETERS time. The reference offset that
            // follows is an H/L split at 413/414 under REFERENCE, a category shared only with
            // REFERENZMETHODE at 574 and the search range pair at 1336/1337.
            AddComObject(ComObjectType.TIMECONSTANTSYNCHRONFILTER, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 408, 0, 0, XMLCategory.CONTROLLERPARAMETERS);
            AddComObject(ComObjectType.OFFSETREFPOSH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 413, 0, 0, XMLCategory.REFERENCE);
            AddComObject(ComObjectType.OFFSETREFPOSL, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 414, 0, 0, XMLCategory.REFERENCE);
            // LAGESOLLWERT and POSACTUAL are read-only POS values at 426 and 427. Only POSACTUAL
            // adds IDX and DP.
            AddComObject(ComObjectType.LAGESOLLWERT, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POS, 426, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.POSACTUAL, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.POS, 427, 0, 0, XMLCategory.NOCATEGORY);
            // The Hall and motor commutation settings at 434–438 mix ROTORANGLE offsets shown as
            // Double with unitless phase-order and pole-pair counts. HALL_PHASEORDER is UInt32,
            // while POLEPAIRS and MOTOR_PHASEORDER are Int32.
            AddComObject(ComObjectType.HALL_OFFSET, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.ROTORANGLE, 434, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.HALL_PHASEORDER, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 435, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.POLEPAIRS, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 436, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.RESOLVEROFFSET, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.ROTORANGLE, 437, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.MOTOR_PHASEORDER, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 438, 0, 0, XMLCategory.DEVICEPARAMETERS);
            // The resolver enabling, selection, setup and resolution settings at 440–449 are all
            // UInt32 on both sides with no unit. Each X10 variant takes the index right after its
            // base entry: 445/446 and 448/449.
            AddComObject(ComObjectType.RESOLVER_ENABLING, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 440, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.RESOLVER_SELECTION_KOMMUTIER, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 441, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.RESOLVER_SETUP, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 445, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.RESOLVER_SETUP_X10, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 446, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.RESOLVER_RESOLUTION, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 448, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.RESOLVER_RESOLUTION_X10, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 449, 0, 0, XMLCategory.DEVICEPARAMETERS);
            // RESOLVER_ABSOLUTE_POSITION at 465 is registered before the ratio entries at 456–461.
            // Other runs do the same, such as 924 after 938, 630 before 628 and 1365 after 1376.
            // It keeps UInt32 on both sides even though its unit is POS.
            AddComObject(ComObjectType.RESOLVER_ABSOLUTE_POSITION, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POS, 465, 0, 0, XMLCategory.NOCATEGORY);
            // Each resolver ratio pairs a signed Int32 numerator with an unsigned UInt32
            // denominator at consecutive indices, for X2A, X2B and X10 in turn. The
            // numerator/divisor entries at 826/827, 831/832 and 836/837 repeat that
            // signed-over-unsigned pattern. The CAN ratios use UInt32 for both halves and the
            // Profibus ones use Int32 for both.
            AddComObject(ComObjectType.RESOLVER_NUMERATOR_X2A, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 456, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.RESOLVER_DENOMINATOR_X2A, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 457, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.RESOLVER_NUMERATOR_X2B, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 458, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.RESOLVER_DENOMINATOR_X2B, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 459, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.RESOLVER_NUMERATOR_X10, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 460, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.RESOLVER_DENOMINATOR_X10, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 461, 0, 0, XMLCategory.DEVICEPARAMETERS);
            // GEBERWINKELACTUAL is a read-only angle in ROTORANGLE units. The motor offset that
            // follows is an H/L split at 478/479 with NOCATEGORY.
            AddComObject(ComObjectType.GEBERWINKELACTUAL, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.ROTORANGLE, 472, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.OFFSETMOTORPOSH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 478, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.OFFSETMOTORPOSL, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 479, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.MOTIDWSTATUS, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 489, 0, 0, XMLCategory.NOCATEGORY);
            // The flags are written NOTSAVEDTOIMS | WRITE here and READ | NOTSAVEDTOIMS on the
            // next entry. Bitwise OR does not depend on operand order, so both spellings give the
            // same combined value. ENCODER_SENDCOMMAND at 490 is write-only and
            // RESOLVER_ENCODERSTATUS at 491 is read-only.
            AddComObject(ComObjectType.ENCODER_SENDCOMMAND, typeof(UInt32), typeof(UInt32), ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.WRITE, ComUnitType.NONE, 490, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.RESOLVER_ENCODERSTATUS, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 491, 0, 0, XMLCategory.NOCATEGORY);
            // The parameter save and load masks at 492 and 493 are stored UInt32 words with no
            // unit. MOTOR_INFO_1 to MOTOR_INFO_4 follow at the consecutive indices 538–541.
            AddComObject(ComObjectType.MOTOR_PARAMETER_SAVE_MASK, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 492, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.MOTOR_PARAMETER_LOAD_MASK, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 493, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.MOTOR_INFO_1, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 538, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.MOTOR_INFO_2, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 539, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.MOTOR_INFO_3, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 540, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.MOTOR_INFO_4, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 541, 0, 0, XMLCategory.NOCATEGORY);
            // CONTROLLERLOCKSTATUS is READ and DP without IDX. CONFIGWORD224 and CONFIGWORD225 at
            // 548 and 549 are stored UInt32 device parameters.
            AddComObject(ComObjectType.CONTROLLERLOCKSTATUS, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.NONE, 546, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.CONFIGWORD224, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 548, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.CONFIGWORD225, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 549, 0, 0, XMLCategory.DEVICEPARAMETERS);
            // CONTROLLERALLOWED appears on exactly five entries: BETRIEBSART, CLEARERRORS,
            // CLEARWARNINGS, AUTOPARAM and SDCARDCOMMAND. BETRIEBSART is the only one of them
            // without WRITE, since it carries no other flag.
            AddComObject(ComObjectType.BETRIEBSART, typeof(UInt32), typeof(UInt32), ComStatusFlags.CONTROLLERALLOWED, ComUnitType.NONE, 564, 0, 0, XMLCategory.NOCATEGORY);
            // The three brake times at 570–572 are UInt32 TIME values under DEVICEPARAMETERS.
            // REFERENZMETHODE at 574 is an Int32 in the REFERENCE category.
            AddComObject(ComObjectType.BREAKUNLOCKTIME, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 570, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.BREAKLOCKTIME, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 571, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.BREAKAUTOTIME, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 572, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.REFERENZMETHODE, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 574, 0, 0, XMLCategory.REFERENCE);
            // CLEARERRORS and CLEARWARNINGS at 594 and 595 are write-only, NOTSAVEDTOIMS Int32
            // entries that also carry CONTROLLERALLOWED.
            AddComObject(ComObjectType.CLEARERRORS, typeof(Int32), typeof(Int32), ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.CONTROLLERALLOWED, ComUnitType.NONE, 594, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.CLEARWARNINGS, typeof(Int32), typeof(Int32), ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.CONTROLLERALLOWED, ComUnitType.NONE, 595, 0, 0, XMLCategory.NOCATEGORY);

            // The three error words at 604–606 are Int32 READ and DP entries. Each holds 32 bits,
            // so together they span the 1–32, 33–64 and 65–96 ranges in their names: 3 × 32 = 96.
            AddComObject(ComObjectType.ERRORS_MAIN_1_32, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.NONE, 604, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.ERRORS_MAIN_33_64, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.NONE, 605, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.ERRORS_MAIN_65_96, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.NONE, 606, 0, 0, XMLCategory.NOCATEGORY);
            // The only entries in the ERRORMANAGEMENT category are ERRORACTIONINDEX, ERRORACTION,
            // ERRORMINACTIONINDEX and ERRORMINACTION. Each index entry is READ, IDX and DP and is
            // registered just before the array that names it as master.
            AddComObject(ComObjectType.ERRORACTIONINDEX, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 616, 0, 0, XMLCategory.ERRORMANAGEMENT);

            // ERRORACTION is an IDX array with no READ, WRITE or NOTSAVEDTOIMS flag, whereas
            // ERRORMINACTION at 619 is READ and NOTSAVEDTOIMS. Both are Int32 on both sides.
            AddComObject(ComObjectType.ERRORACTION, typeof(Int32), typeof(Int32), ComStatusFlags.IDX | ComStatusFlags.ISARRAY, ComUnitType.NONE, 617, 0, 0, XMLCategory.ERRORMANAGEMENT, ComObjectType.ERRORACTIONINDEX);
            AddComObject(ComObjectType.ERRORMINACTIONINDEX, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 618, 0, 0, XMLCategory.ERRORMANAGEMENT);
            AddComObject(ComObjectType.ERRORMINACTION, typeof(Int32), typeof(Int32), ComStatusFlags.IDX | ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.ISARRAY, ComUnitType.NONE, 619, 0, 0, XMLCategory.ERRORMANAGEMENT, ComObjectType.ERRORMINACTIONINDEX);

            // ERRORINDEX is READ and WRITE without IDX. It is the master of the four error-buffer
            // arrays at 625, 626, 627 and 630. Besides ERRORS_SUB_ERROR_INDEX and POSITIONPOINTER,
            // it is the only master in the table that does not carry IDX itself.
            AddComObject(ComObjectType.ERRORINDEX, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.NONE, 624, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.ERRORBUFFER_NR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.ISARRAY, ComUnitType.NONE, 625, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.ERRORINDEX);
            AddComObject(ComObjectType.ERRORBUFFER_INFO, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.ISARRAY, ComUnitType.NONE, 626, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.ERRORINDEX);
            AddComObject(ComObjectType.ERRORBUFFER_TIME, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.ISARRAY, ComUnitType.NONE, 627, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.ERRORINDEX);
            // ERRORBUFFER_INFO2 at 630 is registered with the other buffer arrays, before the
            // sub-error entries at 628 and 629. All four buffer arrays are UInt32, READ,
            // NOTSAVEDTOIMS and ISARRAY.
            AddComObject(ComObjectType.ERRORBUFFER_INFO2, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.ISARRAY, ComUnitType.NONE, 630, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.ERRORINDEX);

            // ERRORS_SUB_ERROR_INDEX mirrors ERRORINDEX: READ, WRITE, NOTSAVEDTOIMS and DP without
            // IDX. Its array ERRORS_SUB_ERROR_0_9 is the only ISARRAY entry in the table that also
            // carries DP.
            AddComObject(ComObjectType.ERRORS_SUB_ERROR_INDEX, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.NONE, 628, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.ERRORS_SUB_ERROR_0_9, typeof(Int32), typeof(Int32), ComStatusFlags.IDX | ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.ISARRAY | ComStatusFlags.DP, ComUnitType.NONE, 629, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.ERRORS_SUB_ERROR_INDEX);

            // BETRIEBSDAUER at 704 is a read-only UInt32 counter word. SETDEFAULT at 706 has no
            // flags, while AUTOPARAM at 712 is WRITE with CONTROLLERALLOWED.
            AddComObject(ComObjectType.BETRIEBSDAUER, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.NONE, 704, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.SETDEFAULT, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 706, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.AUTOPARAM, typeof(Int32), typeof(Int32), ComStatusFlags.WRITE | ComStatusFlags.CONTROLLERALLOWED, ComUnitType.NONE, 712, 0, 0, XMLCategory.NOCATEGORY);
            // TORQUECONSTANT is READ but not NOTSAVEDTOIMS, and is filed under DEVICEPARAMETERS.
            // It is the only entry that uses the TORQUECONSTANT unit.
            AddComObject(ComObjectType.TORQUECONSTANT, typeof(Int32), typeof(Double), ComStatusFlags.READ, ComUnitType.TORQUECONSTANT, 716, 0, 0, XMLCategory.DEVICEPARAMETERS);
            // INBETRIEBNAHMESTATUS at 720 and INBETRIEBNAHMESTATUSITEM at 1289 are both stored
            // UInt32 words under APPLICATIONPARAMETERS.
            AddComObject(ComObjectType.INBETRIEBNAHMESTATUS, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 720, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            // SERIALNUMBER and CONTROLLERTYPE are read-only but still pass APPLICATIONPARAMETERS.
            // The firmware version, revision and subrevision at 732–734 pass NOCATEGORY.
            AddComObject(ComObjectType.SERIALNUMBER, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 728, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.CONTROLLERTYPE, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 729, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.FWVERSION, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 732, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.FWREVISION, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 733, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.FWSUBREVISION, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 734, 0, 0, XMLCategory.NOCATEGORY);
            // The two TYPTECHMODUL entries at 747 and 759 are read-only UInt32 words with no
            // category. Their flags are written with NOTSAVEDTOIMS first, which gives the same
            // value as the usual order.
            AddComObject(ComObjectType.TYPTECHMODUL1, typeof(UInt32), typeof(UInt32), ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.READ, ComUnitType.NONE, 747, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.TYPTECHMODUL2, typeof(UInt32), typeof(UInt32), ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.READ, ComUnitType.NONE, 759, 0, 0, XMLCategory.NOCATEGORY);

            // CUSTOMERID is filed under MOTORIDENT, the category that also holds the IDENT travel,
            // timing and detection entries at 2020–2030.
            AddComObject(ComObjectType.CUSTOMERID, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 783, 0, 0, XMLCategory.MOTORIDENT);
            AddComObject(ComObjectType.REGLERFREIGABESELECTOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 788, 0, 0, XMLCategory.DEVICEPARAMETERS);
            // UDPTIMEOUT is a UInt32 TIME. Together with the four UDP entries below and ETHCONFIG
            // at 1843, it makes up the six COMMPARAMETERS entries in the table.
            AddComObject(ComObjectType.UDPTIMEOUT, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 809, 0, 0, XMLCategory.COMMPARAMETERS);
            // The default literal is larger than Int32.MaxValue (2147483647), so C# types it as
            // uint, and a plain constant cast to int would be a compile-time error. unchecked lets
            // the cast wrap, giving a negative int with the same 32 bits. Any future default above
            // 2147483647 needs the same treatment.
            AddComObject(ComObjectType.UDPIPADDRESS, typeof(Int32), typeof(string), ComStatusFlags.None, ComUnitType.IPADDRESS, 810, 0, unchecked((int)3232235602), XMLCategory.COMMPARAMETERS);
            // UDPPORT is the only UDP entry with a nonzero default other than the address, and
            // 8802 lies inside the 0–65535 range of a port number.
            AddComObject(ComObjectType.UDPPORT, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 811, 0, 8802, XMLCategory.COMMPARAMETERS);
            // Subnet mask and gateway share the address entry's shape: a 32-bit integer data word,
            // the width of an IPv4 address, with a string value type, the IPADDRESS unit and a
            // default of 0.
            AddComObject(ComObjectType.UDPSUBNETMASK, typeof(Int32), typeof(string), ComStatusFlags.None, ComUnitType.IPADDRESS, 812, 0, 0, XMLCategory.COMMPARAMETERS);
            AddComObject(ComObjectType.UDPGATEWAY, typeof(Int32), typeof(string), ComStatusFlags.None, ComUnitType.IPADDRESS, 813, 0, 0, XMLCategory.COMMPARAMETERS);

            // MOTIONTYPE is READ without NOTSAVEDTOIMS, so unlike most read-only entries it is not
            // marked to be kept out of IMS.
            AddComObject(ComObjectType.MOTIONTYPE, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ, ComUnitType.NONE, 822, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            // Position, speed and acceleration each get four consecutive indices, at 824–827,
            // 829–832 and 834–837: variable index, conversion index, numerator, then divisor. The
            // variable index is IDX, WRITE and NOTSAVEDTOIMS, and numerator and divisor are IDX
            // and READ.
            AddComObject(ComObjectType.POSVARINDEX, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 824, 0, 1, XMLCategory.APPLICATIONPARAMETERS);
            // The conversion index sets DATASIZEBYTE while keeping Int32 as its declared data
            // type. The CAN byte entries at 24702–24718 carry the same flag but declare byte or
            // sbyte instead.
            AddComObject(ComObjectType.POSCONVINDEX, typeof(Int32), typeof(Int32), ComStatusFlags.IDX | ComStatusFlags.DATASIZEBYTE, ComUnitType.NONE, 825, 0, 1, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.POSNUMERATOR, typeof(Int32), typeof(Int32), ComStatusFlags.IDX | ComStatusFlags.READ, ComUnitType.NONE, 826, 0, 1, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.POSDIVISOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.READ, ComUnitType.NONE, 827, 0, 100, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.SPEEDVARINDEX, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 829, 0, 1, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.SPEEDCONVINDEX, typeof(Int32), typeof(Int32), ComStatusFlags.IDX | ComStatusFlags.DATASIZEBYTE, ComUnitType.NONE, 830, 0, 1, XMLCategory.APPLICATIONPARAMETERS);
            // The defaults are 1 throughout this block except the three divisors (100) and
            // SPEEDNUMERATOR (60). Numerator over divisor is therefore 1/100 = 0.01 for position
            // and acceleration and 60/100 = 0.6 for speed, and no divisor default is 0.
            AddComObject(ComObjectType.SPEEDNUMERATOR, typeof(Int32), typeof(Int32), ComStatusFlags.IDX | ComStatusFlags.READ, ComUnitType.NONE, 831, 0, 60, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.SPEEDDIVISOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.READ, ComUnitType.NONE, 832, 0, 100, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.ACCELVARINDEX, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 834, 0, 1, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.ACCELCONVINDEX, typeof(Int32), typeof(Int32), ComStatusFlags.IDX | ComStatusFlags.DATASIZEBYTE, ComUnitType.NONE, 835, 0, 1, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.ACCELNUMERATOR, typeof(Int32), typeof(Int32), ComStatusFlags.IDX | ComStatusFlags.READ, ComUnitType.NONE, 836, 0, 1, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.ACCELDIVISOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.READ, ComUnitType.NONE, 837, 0, 100, XMLCategory.APPLICATIONPARAMETERS);

            // The CANopen settings at 853–858 are UInt32 words under DEVICEPARAMETERS. The
            // exception is CANOPENNODEID at 857, which is read-only with NOCATEGORY.
            AddComObject(ComObjectType.CANOPENCOMM, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 853, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.CANOPENBAUDRATE, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 854, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.CANOPENNODEBASE, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 855, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.CANOPENNODEID, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 857, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.CANOPENOPTIONS, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 858, 0, 0, XMLCategory.DEVICEPARAMETERS);

            // 65536 is one more than the largest 16-bit value, so this default needs the UInt32
            // data type it is declared with. It is the only nonzero default among the fieldbus
            // settings at 853–938.
            AddComObject(ComObjectType.PROFICOMM, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 885, 0, 65536, XMLCategory.DEVICEPARAMETERS);
            // PROFIBAUDRATE is read-only yet still passes DEVICEPARAMETERS, unlike PROFIADDRESS at
            // 889, which is read-only with NOCATEGORY.
            AddComObject(ComObjectType.PROFIBAUDRATE, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 886, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.PROFIADDRESSBASE, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 887, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.PROFIADDRESS, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 889, 0, 0, XMLCategory.NOCATEGORY);
            // The Profinet telegram pointers at 896 and 897 are READ, NOTSAVEDTOIMS, IDX and DP,
            // the same flag set as the PNU pointers at 904 and 906.
            AddComObject(ComObjectType.PROFINETRECEIVETELEGRAMPOINTER, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 896, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.PROFINETSENDTELEGRAMPOINTER, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS  | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 897, 0, 0, XMLCategory.NOCATEGORY);
            // Each PNU pointer is the master of the PNU length array registered right after it:
            // 904 for 905 and 906 for 907. Both length arrays are READ, NOTSAVEDTOIMS and ISARRAY.
            AddComObject(ComObjectType.PROFINETRECEIVEPNUPOINTER, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS  | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 904, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.PROFINETRECEIVEPNULENGTH, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.ISARRAY, ComUnitType.NONE, 905, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.PROFINETRECEIVEPNUPOINTER);
            AddComObject(ComObjectType.PROFINETSENDPNUPOINTER, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 906, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.PROFINETSENDPNULENGTH, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.ISARRAY, ComUnitType.NONE, 907, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.PROFINETSENDPNUPOINTER);
            // PROFINETNAMEPOINTER at 936 and PROFINETNAMEDATA at 937 are separate entries.
            // PROFINETNAMEDATA is IDX only and does not name the pointer as master. The
            // string-valued PROFINETDEVICENAME alias appears at the end of the table.
            AddComObject(ComObjectType.PROFINETNAMEPOINTER, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 936, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.PROFINETNAMEDATA, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 937, 0, 0, XMLCategory.NOCATEGORY);
            // PROFINETPROTOCOLL at 938 is registered before PROFINETPROFIENERGY at 924, another
            // place where list order departs from index order.
            AddComObject(ComObjectType.PROFINETPROTOCOLL, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 938, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.PROFINETPROFIENERGY, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 924, 0, 0, XMLCategory.DEVICEPARAMETERS);
            // The Profinet address, subnet mask and gateway at 932–934 have the same Int32, string
            // and IPADDRESS shape as the UDP entries. They are filed under DEVICEPARAMETERS
            // instead of COMMPARAMETERS, all with default 0.
            AddComObject(ComObjectType.PROFINETIPADDRESS, typeof(Int32), typeof(string), ComStatusFlags.None, ComUnitType.IPADDRESS, 932, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.PROFINETSUBNETMASK, typeof(Int32), typeof(string), ComStatusFlags.None, ComUnitType.IPADDRESS, 933, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.PROFINETGATEWAY, typeof(Int32), typeof(string), ComStatusFlags.None, ComUnitType.IPADDRESS, 934, 0, 0, XMLCategory.DEVICEPARAMETERS);
            // The MAC words come as three read-only H/L pairs at 926–931, for the bus, port 1 and
            // port 2. Both halves here are unitless Int32, unlike the POSH/POSL position halves,
            // where L is UInt32.
            AddComObject(ComObjectType.PROFINETMACBUSH, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 926, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.PROFINETMACBUSL, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 927, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.PROFINETMACPORT1H, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 928, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.PROFINETMACPORT1L, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 929, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.PROFINETMACPORT2H, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 930, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.PROFINETMACPORT2L, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 931, 0, 0, XMLCategory.NOCATEGORY);

            // The Sercos settings at 917–923 use Int32 on both sides throughout, whereas the
            // CANopen and Profibus settings use UInt32. SERCOSADDRESS at 922 is the read-only one.
            AddComObject(ComObjectType.SERCOSCOMM, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 917, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.SERCOSBAUDRATE, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 918, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.SERCOSADDRESSBASE, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 919, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.SERCOSLIGHTPOWER, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 920, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.SERCOSADDRESS, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 922, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.SERCOSOPTIONS, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 923, 0, 0, XMLCategory.DEVICEPARAMETERS);

            // IOHCONTROLBITS is a stored UInt32 device parameter. The readings that follow, at
            // 960–963, are the three analog inputs and VOLTZWISCHENKREIS, all READ-only VOLT
            // values.
            AddComObject(ComObjectType.IOHCONTROLBITS, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 944, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.AIN0ACTUALVALUE, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.VOLT, 960, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.AIN1ACTUALVALUE, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.VOLT, 961, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.AIN2ACTUALVALUE, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.VOLT, 962, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.VOLTZWISCHENKREIS, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.VOLT, 963, 0, 0, XMLCategory.NOCATEGORY);
            // Each analog input has an offset at 1032–1034 in VOLT units. Only AIN0 also has a
            // filter time at 1056 and a SAVEZEROAIN0 value at 1057.
            AddComObject(ComObjectType.OFFSETAIN0, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.VOLT, 1032, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.OFFSETAIN1, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.VOLT, 1033, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.OFFSETAIN2, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.VOLT, 1034, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.FILTERTIMEAIN0, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 1056, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.SAVEZEROAIN0, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.VOLT, 1057, 0, 0, XMLCategory.IOCONFIGURATION);
            // AOUTRANGE and AOUTRESOLUTION are read-only VOLT values with NOCATEGORY, placed just
            // before the per-output configuration.
            AddComObject(ComObjectType.AOUTRANGE, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.VOLT, 1064, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.AOUTRESOLUTION, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.VOLT, 1065, 0, 0, XMLCategory.NOCATEGORY);
            // The analog-output entries at 1066–1075 come in pairs, AOUT0 at the even index and
            // AOUT1 at the next odd one. The pairs are function, scale, fixed voltage, KONR and
            // actual value, and only the actual values are READ-only.
            AddComObject(ComObjectType.FUNCTIONAOUT0, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 1066, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.FUNCTIONAOUT1, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 1067, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.SCALEAOUT0, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1068, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.SCALEAOUT1, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1069, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.FIXEDVOLTAGEAOUT0, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.VOLT, 1070, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.FIXEDVOLTAGEAOUT1, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.VOLT, 1071, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.AOUT0KONR, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1072, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.AOUT1KONR, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1073, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.AOUT0ACTUALVALUE, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.VOLT, 1074, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.AOUT1ACTUALVALUE, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.VOLT, 1075, 0, 0, XMLCategory.NOCATEGORY);

            // DIGITALOUTPUTS is the only DP entry in the table that carries neither READ nor
            // WRITE. Its flags are just NOTSAVEDTOIMS and DP.
            AddComObject(ComObjectType.DIGITALOUTPUTS, typeof(UInt32), typeof(UInt32), ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.NONE, 1080, 0, 0, XMLCategory.NOCATEGORY);

            // The five DIGITALOUTFUNCTIONS words sit at consecutive indices 1092–1096, with UInt32
            // on both sides and no category.
            AddComObject(ComObjectType.DIGITALOUTFUNCTIONS, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 1092, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.DIGITALOUTFUNCTIONS2, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 1093, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.DIGITALOUTFUNCTIONS3, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 1094, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.DIGITALOUTFUNCTIONS4, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 1095, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.DIGITALOUTFUNCTIONS5, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 1096, 0, 0, XMLCategory.NOCATEGORY);

            // DIGITALINPUTS is READ, NOTSAVEDTOIMS and DP. IOPINSUSED at 1108 is the first of the
            // digital-input configuration entries filed under IOCONFIGURATION.
            AddComObject(ComObjectType.DIGITALINPUTS, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.NONE, 1100, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.IOPINSUSED, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1108, 0, 0, XMLCategory.IOCONFIGURATION);
            // DIGINPOSSEL0–7 take 1110–1117, followed by 1118 and 1119, and then the function
            // inputs resume at 1125. No entry in this table uses 1120–1124, so a new input must
            // not assume the run is contiguous.
            AddComObject(ComObjectType.DIGINPOSSEL0, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1110, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINPOSSEL1, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1111, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINPOSSEL2, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1112, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINPOSSEL3, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1113, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINPOSSEL4, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1114, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINPOSSEL5, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1115, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINPOSSEL6, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1116, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINPOSSEL7, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1117, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINSAMPLE, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1118, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINSTARTPOS, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1119, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINDIGITALHALT, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1125, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINTIPPZURUECK, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1126, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINTIPPVOR, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1127, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINREFSTART, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1128, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINHOME, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1129, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINNEXT1, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1130, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINNEXT2, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1131, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINSTART, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1132, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINSTOP, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1133, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINSTARTSTOP, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1134, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINREFSWITCH, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1135, 0, 0, XMLCategory.IOCONFIGURATION);
            AddComObject(ComObjectType.DIGINEINRICHTEN, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1136, 0, 0, XMLCategory.IOCONFIGURATION);

            // The temperature warning and shutdown thresholds at 1139 and 1140 are signed TEMP
            // values under DEVICEPARAMETERS.
            AddComObject(ComObjectType.TEMPWARNSCHWELLE, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.TEMP, 1139, 0, 0, XMLCategory.DEVICEPARAMETERS);
            AddComObject(ComObjectType.TEMPSCHWELLE, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.TEMP, 1140, 0, 0, XMLCategory.DEVICEPARAMETERS);
            // The four resistance settings at 1143, 1144, 1146 and 1147 are UInt32 data shown as
            // Double in RESISTANCE units with NOCATEGORY. No entry here takes 1145.
            AddComObject(ComObjectType.TEMPRES25, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.RESISTANCE, 1143, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.TEMPRES100, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.RESISTANCE, 1144, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.TEMPRESBREAK, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.RESISTANCE, 1146, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.TEMPRESSHORT, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.RESISTANCE, 1147, 0, 0, XMLCategory.NOCATEGORY);
            // The three temperature readings at 1148–1150 are READ, NOTSAVEDTOIMS and DP, and all
            // are Int32 shown as Double in TEMP units.
            AddComObject(ComObjectType.TEMPMOTOR, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.TEMP, 1148, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.TEMPLEISTUNG, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.TEMP, 1149, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.TEMPKONDENSATOR, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.TEMP, 1150, 0, 0, XMLCategory.NOCATEGORY);

            // The TRIGFUNC entries at 1184–1187 are unitless Int32 words. Only TRIGFUNCSTATUS is
            // read-only.
            AddComObject(ComObjectType.TRIGFUNCPTR, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1184, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.TRIGFUNCSRC, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1185, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.TRIGFUNCMASK, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1186, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.TRIGFUNCSTATUS, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1187, 0, 0, XMLCategory.NOCATEGORY);
            // TEMPCURVEPOINTER is the master of the two curve arrays below, a RESISTANCE entry at
            // 1189 and a TEMP entry at 1190. Both arrays are Int32 shown as Double and carry IDX
            // and ISARRAY.
            AddComObject(ComObjectType.TEMPCURVEPOINTER, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 1188, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.TEMPCURVEENTRY_R, typeof(Int32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.ISARRAY, ComUnitType.RESISTANCE, 1189, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.TEMPCURVEPOINTER);
            AddComObject(ComObjectType.TEMPCURVEENTRY_T, typeof(Int32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.ISARRAY, ComUnitType.TEMP, 1190, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.TEMPCURVEPOINTER);

            // The travel distances at 1281–1287 are UInt32 shown as Double in POS units under
            // APPLICATIONPARAMETERS. No entry here takes 1283.
            AddComObject(ComObjectType.TOTALDISTANCE, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.POS, 1281, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.SECURITYDISTANCE, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.POS, 1282, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.HWENDSWITCH0, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.POS, 1284, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.HWENDSWITCH1, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.POS, 1285, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.HWREFSWITCH, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.POS, 1286, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.USABLEDISTANCE, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.POS, 1287, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.INBETRIEBNAHMESTATUSITEM, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 1289, 0, 0, XMLCategory.APPLICATIONPARAMETERS);

            // SYNCMODE is an application parameter. START and HOME position data at 1320 and 1321
            // are Int32 words under POSITIONING.
            AddComObject(ComObjectType.SYNCMODE, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 1315, 0, 0, XMLCategory.APPLICATIONPARAMETERS);
            AddComObject(ComObjectType.STARTPOSITIONDATA, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1320, 0, 0, XMLCategory.POSITIONING);
            AddComObject(ComObjectType.HOMEPOSITIONDATA, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1321, 0, 0, XMLCategory.POSITIONING);
            // The software end switches are two H/L splits, maximum at 1328/1329 and minimum at
            // 1330/1331, all under SAFETYPARAMETERS. They are followed by their ACCEL deceleration
            // at 1332.
            AddComObject(ComObjectType.SWENDSWITCHMAXIMUMH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 1328, 0, 0, XMLCategory.SAFETYPARAMETERS);
            AddComObject(ComObjectType.SWENDSWITCHMAXIMUML, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 1329, 0, 0, XMLCategory.SAFETYPARAMETERS);
            AddComObject(ComObjectType.SWENDSWITCHMINIMUMH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 1330, 0, 0, XMLCategory.SAFETYPARAMETERS);
            AddComObject(ComObjectType.SWENDSWITCHMINIMUML, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 1331, 0, 0, XMLCategory.SAFETYPARAMETERS);
            AddComObject(ComObjectType.SWENDSWITCHMINDECEL, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.ACCEL, 1332, 0, 0, XMLCategory.SAFETYPARAMETERS);
            // The reference search range is an H/L split at 1336/1337 under REFERENCE.
            AddComObject(ComObjectType.REFSUCHBEREICHH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 1336, 0, 0, XMLCategory.REFERENCE);
            AddComObject(ComObjectType.REFSUCHBEREICHL, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 1337, 0, 0, XMLCategory.REFERENCE);
            // The two NULLIMPULS entries are the only ones with the ROTORANGLE1000 unit. The
            // distance at 1339 is read-only, and the minimum at 1340 is a stored setting.
            AddComObject(ComObjectType.NULLIMPULSDISTANCE, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.ROTORANGLE1000, 1339, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.NULLIMPULSMINDISTANCE, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.ROTORANGLE1000, 1340, 0, 0, XMLCategory.NOCATEGORY);
            // OVERRIDE is a PERCENT value under SAFETYPARAMETERS. ACTIVEWAYPOINT and REVDISTANCE
            // at 1344 and 1376 are POSITIONING entries.
            AddComObject(ComObjectType.OVERRIDE, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.PERCENT, 1341, 0, 0, XMLCategory.SAFETYPARAMETERS);
            AddComObject(ComObjectType.ACTIVEWAYPOINT, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 1344, 0, 0, XMLCategory.POSITIONING);
            AddComObject(ComObjectType.REVDISTANCE, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.POS, 1376, 0, 0, XMLCategory.POSITIONING);

            // POSITIONPOINTER at 1365 is the master of the seventeen indexed entries that follow
            // at 1424–1445. It is READ and NOTSAVEDTOIMS without IDX. Those seventeen carry IDX
            // but not ISARRAY, which makes them the only master-linked group without ISARRAY.
            AddComObject(ComObjectType.POSITIONPOINTER, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1365, 0, 0, XMLCategory.POSITIONING);
            // POSITIONSTATUSWORD at 1425 is READ with NOCATEGORY and is registered before
            // POSITIONCONTROLWORD at 1424. All the other entries in the block are WRITE and
            // NOTSAVEDTOIMS under POSITIONING.
            AddComObject(ComObjectType.POSITIONSTATUSWORD, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1425, 0, 0, XMLCategory.NOCATEGORY, ComObjectType.POSITIONPOINTER);
            AddComObject(ComObjectType.POSITIONCONTROLWORD, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1424, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            AddComObject(ComObjectType.POSITIONCURRENTGAIN, typeof(UInt32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.TORQUEFEEDFORWARD, 1426, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            AddComObject(ComObjectType.POSITIONSUCCESSOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1427, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            // The target position is an indexed H/L split at 1428/1429. Unlike the other pairs,
            // the H half here is also NOTSAVEDTOIMS, as is the rest of the block.
            AddComObject(ComObjectType.POSITIONENDH, typeof(Int32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSH, 1428, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            AddComObject(ComObjectType.POSITIONENDL, typeof(UInt32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 1429, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            // Speed, end speed, acceleration and deceleration at 1430–1433 are signed Int32 values
            // in SPEED and ACCEL units.
            AddComObject(ComObjectType.POSITIONSPEED, typeof(Int32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.SPEED, 1430, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            AddComObject(ComObjectType.POSITIONENDSPEED, typeof(Int32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.SPEED, 1431, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            AddComObject(ComObjectType.POSITIONACCEL, typeof(Int32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.ACCEL, 1432, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            AddComObject(ComObjectType.POSITIONDECEL, typeof(Int32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.ACCEL, 1433, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            // The remaining-distance trigger is a UInt32 in POS units. It is followed by TIME-unit
            // entries at 1435, 1440, 1442 and 1445, with no entry here taking 1436–1439 or 1441.
            AddComObject(ComObjectType.POSITIONRESTWEGTRIGGER, typeof(UInt32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POS, 1434, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            AddComObject(ComObjectType.POSITIONRESTZEITTRIGGER, typeof(UInt32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.TIME, 1435, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            AddComObject(ComObjectType.POSITIONANFAHRVERZOEGERUNG, typeof(UInt32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.TIME, 1440, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            AddComObject(ComObjectType.POSITIONRUCKFREI, typeof(UInt32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.TIME, 1442, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            AddComObject(ComObjectType.POSITIONCONTROLWORD2, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1443, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            // POSITIONDREHMOMENTSCHWELLE is the block's only CURRENT entry, and
            // POSITIONCURRENTGAIN at 1426 is the only entry in the table with the
            // TORQUEFEEDFORWARD unit.
            AddComObject(ComObjectType.POSITIONDREHMOMENTSCHWELLE, typeof(Int32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.CURRENT, 1444, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);
            AddComObject(ComObjectType.POSITIONTOLERANZZEIT, typeof(UInt32), typeof(Double), ComStatusFlags.IDX | ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.TIME, 1445, 0, 0, XMLCategory.POSITIONING, ComObjectType.POSITIONPOINTER);

            // SDCARDCOMMAND is a write-only UInt32 with CONTROLLERALLOWED. ETHCONFIG at 1843 is
            // the last of the six COMMPARAMETERS entries.
            AddComObject(ComObjectType.SDCARDCOMMAND, typeof(UInt32), typeof(UInt32), ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.CONTROLLERALLOWED, ComUnitType.NONE, 1776, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.ETHCONFIG, typeof(Int32), typeof(Int32), ComStatusFlags.None, ComUnitType.NONE, 1843, 0, 0, XMLCategory.COMMPARAMETERS);
            // The FSM entries run from 1872 to 1896. FSMCONTROL is write-only and FSMSTATUS is
            // READ and DP, while FSMDISKREPANZZEIT, FSMTYP and FSMHWREVISION are the ones filed
            // under SAFETYPARAMETERS.
            AddComObject(ComObjectType.FSMCONTROL, typeof(Int32), typeof(Int32), ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1872, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.FSMSTATUS, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.NONE, 1873, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.FSMDISKREPANZZEIT, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 1874, 0, 0, XMLCategory.SAFETYPARAMETERS);
            AddComObject(ComObjectType.FSMINPUTS, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1886, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.FSMTYP, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1891, 0, 0, XMLCategory.SAFETYPARAMETERS);
            // The FSM serial number is read as three Int32 words at 1892–1894, high, middle and
            // low. They are registered separately from the string-valued FSMSERIALNR alias at the
            // end of the table.
            AddComObject(ComObjectType.FSMSERIALNRHI, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1892, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.FSMSERIALNRMID, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1893, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.FSMSERIALNRLO, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1894, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.FSMHWREVISION, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1895, 0, 0, XMLCategory.SAFETYPARAMETERS);
            AddComObject(ComObjectType.FSMSWREVISION, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1896, 0, 0, XMLCategory.NOCATEGORY);
            // PROFINETDIP at 1906 is a read-only UInt32 registered after the FSM entries rather
            // than with the other Profinet entries.
            AddComObject(ComObjectType.PROFINETDIP, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 1906, 0, 0, XMLCategory.NOCATEGORY);

            // The IDENT block at 2016–2030 starts with a write-only control word and two read-only
            // status words, all Int32 with NOCATEGORY.
            AddComObject(ComObjectType.IDENTCONTROL, typeof(Int32), typeof(Int32), ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.WRITE, ComUnitType.NONE, 2016, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.IDENTSTATUS, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 2017, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.IDENTMOKSTATUS, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.NONE, 2018, 0, 0, XMLCategory.NOCATEGORY);
            // The identification travel distance is an H/L split at 2020/2021 under MOTORIDENT.
            // Its speed, times and reference speed at 2022–2027 are stored under MOTORIDENT too.
            AddComObject(ComObjectType.IDENTTRAVELDISTH, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.POSH, 2020, 0, 0, XMLCategory.MOTORIDENT);
            AddComObject(ComObjectType.IDENTTRAVELDISTL, typeof(UInt32), typeof(Double), ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.POSL, 2021, 0, 0, XMLCategory.MOTORIDENT);
            AddComObject(ComObjectType.IDENTTRAVELSPEED, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 2022, 0, 0, XMLCategory.MOTORIDENT);
            AddComObject(ComObjectType.IDENTBLOCKDETECTTIME, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 2023, 0, 0, XMLCategory.MOTORIDENT);
            AddComObject(ComObjectType.IDENTMOVINGTIMEOUT, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 2024, 0, 0, XMLCategory.MOTORIDENT);
            AddComObject(ComObjectType.IDENTDIRACNREF, typeof(Int32), typeof(Double), ComStatusFlags.None, ComUnitType.SPEED, 2026, 0, 0, XMLCategory.MOTORIDENT);
            AddComObject(ComObjectType.IDENTDIRACDURATION, typeof(UInt32), typeof(Double), ComStatusFlags.None, ComUnitType.TIME, 2027, 0, 0, XMLCategory.MOTORIDENT);
            // IDENTZDETECTMIN and IDENTZDETECTMAX are READ-only PERCENT values that still pass
            // MOTORIDENT, while most read-only entries pass NOCATEGORY.
            AddComObject(ComObjectType.IDENTZDETECTMIN, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.PERCENT, 2029, 0, 0, XMLCategory.MOTORIDENT);
            AddComObject(ComObjectType.IDENTZDETECTMAX, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS, ComUnitType.PERCENT, 2030, 0, 0, XMLCategory.MOTORIDENT);
            // TORQUEACTUAL reuses index 69 and subindex 0 from CURRENTACTUAL, with the same
            // CURRENT unit but an added DP flag. That gives a second name for the same index and
            // subindex.
            AddComObject(ComObjectType.TORQUEACTUAL, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.CURRENT, 69, 0, 0, XMLCategory.NOCATEGORY);
            // Like TORQUEACTUAL, SPEEDRPM is registered in the IDENT block although its index,
            // 377, is the same as SPEEDACTUAL's. It differs from SPEEDACTUAL by its unit and by
            // lacking IDX.
            AddComObject(ComObjectType.SPEEDRPM, typeof(Int32), typeof(Double), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.DP, ComUnitType.SPEEDRPM, 377, 0, 0, XMLCategory.NOCATEGORY);

            // The Bluetooth enable and parameter words at 2096 and 2100 are stored UInt32 values
            // with no category.
            AddComObject(ComObjectType.BLUETOOTHENABLE, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 2096, 0, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.BLUETOOTHPARAM, typeof(UInt32), typeof(UInt32), ComStatusFlags.None, ComUnitType.NONE, 2100, 0, 0, XMLCategory.NOCATEGORY);

            // CAN_VENDORID uses index 4120 with subindex 1, READ and IDX, and starts the CANOPEN
            // category.
            AddComObject(ComObjectType.CAN_VENDORID, typeof(UInt32), typeof(UInt32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX, ComUnitType.NONE, 4120, 1, 0, XMLCategory.CANOPEN);
            // These CAN entries declare byte or sbyte data with a wider UInt32 or Int32 value type
            // and DATASIZEBYTE. The unsigned units entries hold 0–255 and the sbyte decimal counts
            // −128 to 127, so defaults such as 208 for CANSPEEDUNITS and 224 for CANACCELUNITS
            // must stay at or below 255.
            AddComObject(ComObjectType.CANPOLARITYFLAGS, typeof(byte), typeof(UInt32), ComStatusFlags.DATASIZEBYTE, ComUnitType.NONE, 24702, 0, 0, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANPOSDECIMALS, typeof(sbyte), typeof(Int32), ComStatusFlags.DATASIZEBYTE, ComUnitType.NONE, 24713, 0, 0, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANPOSUNITS, typeof(byte), typeof(UInt32), ComStatusFlags.DATASIZEBYTE, ComUnitType.NONE, 24714, 0, 2, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANSPEEDDECIMALS, typeof(sbyte), typeof(Int32), ComStatusFlags.DATASIZEBYTE, ComUnitType.NONE, 24715, 0, 0, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANSPEEDUNITS, typeof(byte), typeof(UInt32), ComStatusFlags.DATASIZEBYTE, ComUnitType.NONE, 24716, 0, 208, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANACCELDECIMALS, typeof(sbyte), typeof(Int32), ComStatusFlags.DATASIZEBYTE, ComUnitType.NONE, 24717, 0, 0, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANACCELUNITS, typeof(byte), typeof(UInt32), ComStatusFlags.DATASIZEBYTE, ComUnitType.NONE, 24718, 0, 224, XMLCategory.CANOPEN);
            // Each CAN ratio shares one index and splits its two halves over subindices 1 and 2.
            // They sit at 24721, 24722, 24723, 24724 and 24727, with no entry here taking 24725 or
            // 24726. All are UInt32 with default 1, so every ratio starts as 1/1.
            AddComObject(ComObjectType.CANANTRIEB, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX, ComUnitType.NONE, 24721, 1, 1, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANABTRIEB, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX, ComUnitType.NONE, 24721, 2, 1, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANFEEDCONSTANTNUMERATOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX, ComUnitType.NONE, 24722, 1, 1, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANFEEDCONSTANTDIVISOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX, ComUnitType.NONE, 24722, 2, 1, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANPOSFACTORNUMERATOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX, ComUnitType.NONE, 24723, 1, 1, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANPOSFACTORDIVISOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX, ComUnitType.NONE, 24723, 2, 1, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANSPEEDFACTORNUMERATOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX, ComUnitType.NONE, 24724, 1, 1, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANSPEEDFACTORDIVISOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX, ComUnitType.NONE, 24724, 2, 1, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANACCELFACTORNUMERATOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX, ComUnitType.NONE, 24727, 1, 1, XMLCategory.CANOPEN);
            AddComObject(ComObjectType.CANACCELFACTORDIVISOR, typeof(UInt32), typeof(UInt32), ComStatusFlags.IDX, ComUnitType.NONE, 24727, 2, 1, XMLCategory.CANOPEN);

            // All Profibus entries use subindex 4. Several share an index number with earlier
            // entries, at 17, 18, 20–26, 38, 39 and 96, and differ from them only by subindex.
            // Receive data n sits at 17 + n and send data n at 33 + n, so DATA7 is 24 for receive
            // and 40 for send.
            AddComObject(ComObjectType.PROFIBUSRECEIVETELEGRAMDATA0, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 17, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSRECEIVETELEGRAMDATA1, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 18, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSRECEIVETELEGRAMDATA2, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 19, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSRECEIVETELEGRAMDATA3, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 20, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSRECEIVETELEGRAMDATA4, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 21, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSRECEIVETELEGRAMDATA5, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 22, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSRECEIVETELEGRAMDATA6, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 23, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSRECEIVETELEGRAMDATA7, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 24, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSRECEIVETELEGRAMDATA8, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 25, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSRECEIVETELEGRAMDATA9, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 26, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSSENDTELEGRAMDATA0, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 33, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSSENDTELEGRAMDATA1, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 34, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSSENDTELEGRAMDATA2, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 35, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSSENDTELEGRAMDATA3, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 36, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSSENDTELEGRAMDATA4, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 37, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSSENDTELEGRAMDATA5, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 38, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSSENDTELEGRAMDATA6, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 39, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSSENDTELEGRAMDATA7, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 40, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSSENDTELEGRAMDATA8, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 41, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSSENDTELEGRAMDATA9, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 42, 4, 0, XMLCategory.PROFIBUS);
            // The Profibus control and status words at 64 and 65 are the only Profibus entries
            // with WRITE or READ, NOTSAVEDTOIMS and DP. All other Profibus entries are IDX only.
            AddComObject(ComObjectType.PROFIBUSCONTROLWORD, typeof(Int32), typeof(Int32), ComStatusFlags.WRITE | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 64, 4, 0, XMLCategory.NOCATEGORY);
            AddComObject(ComObjectType.PROFIBUSSTATUSWORD, typeof(Int32), typeof(Int32), ComStatusFlags.READ | ComStatusFlags.NOTSAVEDTOIMS | ComStatusFlags.IDX | ComStatusFlags.DP, ComUnitType.NONE, 65, 4, 0, XMLCategory.NOCATEGORY);
            // The gear and feed-constant numerators and divisors at 85–88 default to 1, so each
            // ratio starts at 1/1. The index and convert-index entries at 89–96 default to 0, and
            // all use Int32 on both sides.
            AddComObject(ComObjectType.PROFIBUSGEARNUMERATOR, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 85, 4, 1, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSGEARDIVISOR, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 86, 4, 1, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSFEEDCONSTANTNUMERATOR, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 87, 4, 1, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSFEEDCONSTANTDIVISOR, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 88, 4, 1, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSFEEDCONSTANTINDEX, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 89, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSFEEDCONSTANTCONVERTINDEX, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 90, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSPOSITIONINDEX, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 91, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSPOSITIONCONVERTINDEX, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 92, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSSPEEDINDEX, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 93, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSSPEEDCONVERTINDEX, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 94, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSACCELINDEX, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 95, 4, 0, XMLCategory.PROFIBUS);
            AddComObject(ComObjectType.PROFIBUSACCELCONVERTINDEX, typeof(Int32), typeof(Int32), ComStatusFlags.IDX, ComUnitType.NONE, 96, 4, 0, XMLCategory.PROFIBUS);

            // The ALIAS entries close the table. Most stop after the flags or the unit, so their
            // index, subindex, default and category come from AddComObject's parameter defaults.
            // Only REFSPEED and PROFINETDEVICENAME pass those columns explicitly, both with index
            // and subindex 0.
            AddComObject(ComObjectType.DREHZAHL, typeof(Int32), typeof(Double), ComStatusFlags.ALIAS, ComUnitType.SPEEDRPM);
            // REFSPEED's default of 100000 fits easily in Int32, whose maximum is 2147483647. Its
            // unit is NONE, while the other speed aliases, DREHZAHL and DREHZAHLGRENZE, use
            // SPEEDRPM.
            AddComObject(ComObjectType.REFSPEED, typeof(Int32), typeof(Double), ComStatusFlags.ALIAS, ComUnitType.NONE, 0, 0, 100000);
            AddComObject(ComObjectType.DREHMOMENT, typeof(Int32), typeof(Double), ComStatusFlags.ALIAS, ComUnitType.CURRENT);
            AddComObject(ComObjectType.DREHZAHLGRENZE, typeof(Int32), typeof(Double), ComStatusFlags.ALIAS, ComUnitType.SPEEDRPM);
            AddComObject(ComObjectType.DREHZAHLACCEL, typeof(Int32), typeof(Double), ComStatusFlags.ALIAS, ComUnitType.ACCEL);
            AddComObject(ComObjectType.DREHMOMENTBEGRENZUNG, typeof(Int32), typeof(Double), ComStatusFlags.ALIAS, ComUnitType.CURRENT);
            AddComObject(ComObjectType.ANFAHRMOMENT, typeof(Int32), typeof(Double), ComStatusFlags.ALIAS, ComUnitType.CURRENT);
            // TORQUESELECTOR through DREHZAHLGRENZEACTIVE, along with VARIABLE and REFERENZFLAGS,
            // pass only name, types and flags. Even their unit therefore comes from AddComObject's
            // default.
            AddComObject(ComObjectType.TORQUESELECTOR, typeof(Int32), typeof(Int32), ComStatusFlags.ALIAS);
            AddComObject(ComObjectType.SPEEDLIMITSELECTOR, typeof(Int32), typeof(Int32), ComStatusFlags.ALIAS);
            AddComObject(ComObjectType.SPEEDSELECTOR, typeof(Int32), typeof(Int32), ComStatusFlags.ALIAS);
            AddComObject(ComObjectType.TORQUELIMITSELECTOR, typeof(Int32), typeof(Int32), ComStatusFlags.ALIAS);
            AddComObject(ComObjectType.AOUTMONITOR, typeof(Int32), typeof(Int32), ComStatusFlags.ALIAS);
            AddComObject(ComObjectType.DREHZAHLGRENZEACTIVE, typeof(Int32), typeof(Int32), ComStatusFlags.ALIAS);
            // FSMSERIALNR is the only alias with READ and one of two string-valued aliases. It
            // uses the STRING unit, as PROFINETDEVICENAME does.
            AddComObject(ComObjectType.FSMSERIALNR, typeof(Int32), typeof(string), ComStatusFlags.ALIAS | ComStatusFlags.READ, ComUnitType.STRING);
            AddComObject(ComObjectType.VARIABLE, typeof(Int32), typeof(Int32), ComStatusFlags.ALIAS);
            AddComObject(ComObjectType.REFERENZFLAGS, typeof(Int32), typeof(Int32), ComStatusFlags.ALIAS);
            // PROFINETDEVICENAME is a string-valued alias that passes explicit zeros for index,
            // subindex and default so it can set DEVICEPARAMETERS as its category. It is the only
            // alias with a category other than the default.
            AddComObject(ComObjectType.PROFINETDEVICENAME, typeof(Int32), typeof(string), ComStatusFlags.ALIAS, ComUnitType.STRING, 0, 0, 0, XMLCategory.DEVICEPARAMETERS);
        }

        #endregion
        #endregion
    }
}
