#!/usr/bin/env bash
# Builds the device stand-in and the solution, then runs each tool in a pseudo-terminal against a
# copy of stubs/device.txt, typing its input, and checks what it prints and what it sets.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root" || exit 1
gcc -shared -fPIC -o stubs/libRaldaren.so stubs/raldaren.c || exit 1
dotnet build -v q --nologo Raldaren.slnx || exit 1

work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
export LD_LIBRARY_PATH="$root/stubs" RALDAREN_DEVICE="$work/device.txt"
passed=0 failed=0

# device [SED]: a new device file, the sample changed by the sed script SED
device() { sed "${1:-}" stubs/device.txt > "$RALDAREN_DEVICE"; }

# run TOOL [INPUT]: runs the tool with INPUT typed (escapes as printf %b takes them); sets out, rc.
# The terminal echoes the input before the tool starts; that echo is left out of out.
run() {
    out=$(cd "$work" && printf '%b' "${2:-}" | timeout 30 script -qec "$root/bin/$1" /dev/null |
        tr -d '\r' | sed 's/\x1b[^a-zA-Z=>]*[a-zA-Z=>]//g'; echo "rc=${PIPESTATUS[1]}")
    rc=${out##*rc=} out=${out%rc=*}
    out=${out#"$(printf '%b' "${2:-}")"}
}

# expect NAME RC LINE...: the last run exited with RC and printed each LINE whole, in this order
expect() {
    local name=$1 want=$2
    shift 2
    if [ "$rc" = "$want" ] && printf '%s\n' "$@" |
        awk 'BEGIN { i = 0 } NR == FNR { line[n++] = $0; next } i < n && $0 == line[i] { i++ } END { exit i < n }' - <(printf '%s\n' "$out"); then
        passed=$((passed + 1))
    else
        failed=$((failed + 1))
        printf 'FAILED: %s (exit %s, expected %s)\n%s\n\n' "$name" "$rc" "$want" "$out"
    fi
}

# stored NAME LINE...: the device file holds each LINE, in this order
stored() {
    local name=$1
    shift
    out=$(cat "$RALDAREN_DEVICE") rc=0
    expect "$name" 0 "$@"
}

# --- one test a tool, against the sample device

device; run UpsOff '30\n'
expect UpsOff 0 'WARNING: UPS will be turned off in 30 seconds!'
stored 'UpsOff sends the delay' 'ShutdownUps i 30'

run BatteryState 'xq'
expect BatteryState 0 'CMOS battery state: good' 'CMOS battery state: good'

run PanelLock '0\n'
expect PanelLock 0 'Lock time is 0 ms' 'Lock time is set to 2000 ms' 'Panel is unlocked' 'Panel locked'
run PanelLock '0\n'
expect 'PanelLock toggles back' 0 'Lock time is 2000 ms' 'Lock time is set to 0 ms' 'Panel is locked' 'Panel unlocked'

run BiosVersion
expect BiosVersion 0 'BIOS version: V1.23 2026-03-01'

run ReadyRelayState 'xq'
expect ReadyRelayState 0 'Relay state IF1: True' 'Relay state IF2: False' 'Relay state IF1: False' 'Relay state IF2: True'

run UpsState 'xq'
expect UpsState 0 'Status flags:' ' Power OK' ' Low battery' 'Battery voltage: 24100 mV' 'Battery current: 350 mA' \
    'Battery temperature: 27 degrees Celsius'

run Display '0\n55\n0\n12\n'
expect Display 0 'Brightness: 80%' 'Auto mode, equalizer value: 8'
run Display '1\n60\n1\n'
expect 'Display, another panel' 0 'Brightness: 50%' 'User mode, equalizer value: 3'
run Display '0\n60\n1\n'
expect 'Display reads back what it set' 0 'Brightness: 55%' 'User mode, equalizer value: 12'

run UsbState '0\n3aq'
expect UsbState 0 'USB0: enabled' 'USB1: enabled' 'USB2: disabled' 'USB3: enabled' 'USB4: disabled' 'USB3 disabled' \
    'USB0 disabled' 'USB1 disabled' 'USB2 enabled' 'USB3 enabled' 'USB4 enabled'
run UsbState '0\nq'
expect 'UsbState reads back what it set' 0 'USB0: disabled' 'USB1: disabled' 'USB2: enabled' 'USB3: enabled' 'USB4: enabled'

run Fans 'xq'
expect Fans 0 'Minimum speed of the fan kit: 30%' 'Minimum speed of the second fan kit: 40%' 'Module 1 fan 0 speed: 2400 rpm' \
    'Module 1 fan 1 speed: 2350 rpm' 'Panel 0 fan speed: 1800 rpm' 'Panel 1 fan speed: 1650 rpm'

run Keys '0\nxq'
expect Keys 0 'Key count of panel 0: 64' 'Key configuration state: valid' 'Key layer: 1' 'Key layer 0 set' 'Key layer mode: Toggle' \
    'Panel 0 unlocked' 'Panel 0 locked' 'Key switches of panel 0: 05h' 'Key matrix of panel 0:' \
    '00 00 04 00 00 00 00 00 00 00 00 00 00 00 00 00 ' 'First key: 18'
run Keys '0\nq'
expect 'Keys reads back what it set' 0 'Key layer: 0' 'Panel 0 locked' 'Panel 0 locked'

run Leds '0\nxxxxq'
expect Leds 0 'LED count of panel 0: 32' 'LED Matrix of panel 0:' "$(printf '55555555 %.0s' {1..8})" 'LED Matrix of panel 0:' \
    "$(printf 'AAAAAAAA %.0s' {1..8})" 'LED Matrix of panel 0:' "$(printf 'FFFFFFFF %.0s' {1..8})" 'LED Matrix of panel 0:' \
    "$(printf '00000000 %.0s' {1..8})"

run PanelInfo '0\n'
expect PanelInfo 0 'Model number: PANEL-15T' 'HW revision: A1' 'Serial number: P0000042' 'Vendor ID: 0000ABCDh (43981)' \
    'Device ID: 00005678h (22136)' 'Compat.ID: 0003h (3)' 'Module name: Display unit' 'Model number: DISPLAY-15' \
    'Device ID: 00006001h (24577)' 'Module name: Key unit' 'Serial number: M0600002' 'Compat.ID: 0002h (2)'

device; run PanelState
expect PanelState 0 'Panel 0: detected linked ' ' keys are enabled' 'Panel 1: detected  locked' ' keys are disabled'

run PcInfo '1\n'
expect PcInfo 0 'Device ID: 00001234h (4660)' 'Compat.ID: 0002h (2)' 'Vendor ID: 0000ABCDh (43981)' 'HW revision: B2' \
    'Serial number: S1000001' 'Model number: IPC-CPU-100' 'Parent Device ID: 00000100h (256)' 'Parent compat.ID: 0001h (1)' \
    'Firmware version: 2.10'

run Statistics
expect Statistics 0 'IF1 CPU board power-on: 1234.50 hours, 321 cycles' 'IF1 CPU board backlight on: 980.25 hours, 250 cycles' \
    'Module 1 fan 0 on: 1200.50 hours, 15 cycles' 'IF2 UPS board power-on: 1100.00 hours' \
    'IF2 UPS board UPS on battery: 3.75 hours, 7 cycles' 'Panel 0 power-on: 5000 hours, 120 cycles' \
    'Panel 0 backlight-on: 4200 hours, 300 cycles' 'Display unit power-on: 4999.50 hours, 119 cycles' \
    'Display unit backlight-on: 4100.25 hours, 290 cycles' 'Panel 1 power-on: 800 hours, 40 cycles'

run Temperatures 'xq'
expect Temperatures 0 'IF1 CPU board sensor 0 temperature: 45.50 degrees Celsius' \
    'IF1 CPU board sensor 1 temperature: 38.25 degrees Celsius' 'IF2 UPS board sensor 0 temperature: 31.00 degrees Celsius' \
    'Panel 0 temperature: 35 degrees Celsius' 'Display unit sensor 0 temperature: 36.50 degrees Celsius' \
    'Key unit sensor 0 temperature: 33.00 degrees Celsius' 'Panel 1 temperature: 29 degrees Celsius'

run UpsUset '600\n'
expect UpsUset 0 'Percent: 100' 'Low battery shutdown time: 300 sec' 'Set user settings...' 'Percent: 100'
run UpsUset '20\n'
expect 'UpsUset reads back what it set' 0 'Low battery shutdown time: 600 sec'
stored 'UpsUset keeps the other settings' 'File.0 x 01 00 05 00 14 00 00 00'

run UserSid 'abcd1234\n'
expect UserSid 0 'User Serial ID: 12345678h'
run UserSid '1\n'
expect 'UserSid reads back what it set' 0 'User Serial ID: ABCD1234h'

run Versions
expect Versions 0 'IF1 CPU board FPGA version: 1.04' 'IF2 UPS board FPGA version: 1.12' 'Panel 0 FPGA version: 1.07' \
    'Display unit FPGA version: 2.03' 'Key unit FPGA version: 2.04' 'Panel 1 FPGA version: 1.05' 'Display unit FPGA version: 2.01'

run Voltages
expect Voltages 0 'Vbat: 3012 mV' 'Battery state: Good' 'Vin: 24050 mV' 'Wcpu: 15500 mV'

run Watchdog '200\n3000\nxxq'
expect Watchdog 0 'Watchdog time: min. 100 ms' 'Watchdog time: max. 5000 ms' 'Watchdog time set to min. 200 ms' \
    'Watchdog time set to max. 3000 ms' '..'
stored 'Watchdog toggles, then sets both times back to 0' 'WatchdogValue.0 i 0' 'WatchdogValue.1 i 0' 'ToggleWatchdog i 2'

# --- invalid input: an empty line or a value out of range ends with the tool's own line and exit 1
while IFS='|' read -r tool input line; do
    device; run "$tool" "$input"
    expect "$tool rejects '$input'" 1 "$line"
done <<'CASES'
UpsOff|\n|ERROR: invalid value
PanelLock|16\n|ERROR: invalid value
Display|0\n101\n|ERROR: invalid value
Display|0\n50\n2\n|ERROR: invalid value
Display|0\n50\n0\n16\n|ERROR: invalid value
UsbState|\n|ERROR: Invalid value
Keys|16\n|ERROR: Invalid value
Leds|\n|ERROR: Invalid value
PanelInfo|16\n|ERROR: invalid value
PcInfo|256\n|ERROR: Invalid value
UpsUset|1201\n|ERROR: Invalid value
UserSid|\n|ERROR: Invalid value
Watchdog|\n|ERROR: Invalid value
CASES

device; run UsbState '0\n7q'
expect 'UsbState rejects a key and goes on' 0 'ERROR: Invalid value'

# --- a panel the device lacks can't be selected
while IFS='|' read -r tool line; do
    run "$tool" '5\n'
    expect "$tool on a missing panel" 1 "$line"
done <<'CASES'
PanelLock|ERROR: can't select panel 5 (error 50)
Display|ERROR: can't select panel (error 50)
UsbState|ERROR: Can't select panel (error 50)
Keys|ERROR: Can't select panel 5 (error 50)
Leds|ERROR: Can't select panel 5 (error 50)
PanelInfo|ERROR: can't select panel 5 (error 50)
CASES

# --- UPS: none, not connected, no temperature
device 's/^HardwareValue.0 i 1/HardwareValue.0 i 0/'
run UpsOff '30\n'
expect 'UpsOff without a UPS' 1 'UPS does not exist.'
run UpsState 'xq'
expect 'UpsState without a UPS' 1 'UPS does not exist'
run UpsUset '30\n'
expect 'UpsUset without a UPS' 1 'UPS does not exist'
device 's/^HardwareValue.1 i 1/HardwareValue.1 i 0/'; run UpsState 'xq'
expect 'UpsState, UPS not connected' 0 'UPS not connected'
device 's/^Temperature.0 c 27/Temperature.0 c -128/'; run UpsState 'xq'
expect 'UpsState without a battery temperature' 0 'Battery current: 350 mA' 'Battery temperature: (none)'

# --- device errors show their code; the tool goes on or stops where its code says so
device 's/^Voltage.0 i .*/Voltage.0 e 5/'; run Voltages
expect 'Voltages goes on after an error' 0 "ERROR: Can't get battery voltage (error 5)" 'Battery state: Good' 'Vin: 24050 mV'
device '/^FirmwareValue.0 /d'; run BiosVersion
expect 'BiosVersion, value missing' 0 "ERROR: Can't get BIOS version (error 50)"
device 's/^HardwareValue.2 i .*/HardwareValue.2 e 7/'; run UpsState 'x'
expect 'UpsState stops on a flags error' 0 "ERROR: can't get flags (error 7)"
device 's/^\(ModuleHardwareValue.0.[12].0\) i ./\1 e 5/'; run ReadyRelayState 'q'
expect 'ReadyRelayState with no relay' 1 "ERROR: can't get IF1 relay state (error 5)" "ERROR: can't get IF2 relay state (error 5)"
device 's/^P0.DisplayEqualizer.0 i 1/P0.DisplayEqualizer.0 e 9/'; run Display '0\n50\n'
expect 'Display stops on an equalizer error' 1 "ERROR: can't get display equalizer mode and value (error 9)"
device 's/^P0.KeyCount c 64/P0.KeyCount c 0/'; run Keys '0\n'
expect 'Keys ends on a panel without keys' 0 'Key count of panel 0: 0' 'Key layer mode: Toggle'
device 's/^File.0 x .*/File.0 e 13/'; run UpsUset '100\n'
expect 'UpsUset starts from 180 s with no settings stored' 0 'Low battery shutdown time: 180 sec' 'Percent: 100'
stored 'UpsUset stores the default record with the new time' 'File.0 x 01 00 00 00 64 00 00 00'
run UpsUset '20\n'
expect 'UpsUset then reads back the new time' 0 'Low battery shutdown time: 100 sec'
device 's/^File.0 x .*/File.0 e 5/'; run UpsUset '100\n'
expect 'UpsUset stops on another upload error' 1 "ERROR: Can't upload UPS user settings (error 5)" \
    "ERROR: Can't get UPS correction values"

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
