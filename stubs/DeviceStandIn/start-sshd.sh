#!/bin/sh
# STAND-IN: starts the SSH side of one fault recorder (RPV311 or DR60), not the device's software:
# Debian's OpenSSH server on ADDRESS:22 only, serving DEVICE_DIR as the device's root file system
# (ChrootDirectory), with device-shell.sh as ForceCommand answering the device's commands and
# OpenSSH's sftp-server and scp copying its files. Run as root:
#   start-sshd.sh DEVICE_DIR ADDRESS USER PASSWORD [KEYUSER PUBKEYFILE]
# USER logs in with PASSWORD (SSH commands, SFTP, SCP); KEYUSER ("download") with the OpenSSH
# public key in PUBKEYFILE (pscp). Users are made system-wide when missing, so a user name shared
# by several devices has one password. DEVICE_DIR and every folder above it must be root's and
# writable by root only (sshd's rule for ChrootDirectory; /tmp is not). The script copies into
# DEVICE_DIR the few programs the commands need (bin/, lib/, lib64/, usr/, dev/null),
# writes etc/passwd with its users (scp and sftp-server want it) and makes home/<user>.
# It prints the pid of the sshd; stop-sshd.sh ADDRESS stops it. Its files are in
# /run/device-stand-in/ADDRESS, where the host key is kept from one start to the next.
set -e
[ $# -eq 4 ] || [ $# -eq 6 ] || { echo "usage: $0 DEVICE_DIR ADDRESS USER PASSWORD [KEYUSER PUBKEYFILE]" >&2; exit 2; }
dev=$(cd "$1" && pwd -P)
address=$2 user=$3 password=$4 keyuser=$5 pubkey=$6
state=/run/device-stand-in/$address
here=$(cd "$(dirname "$0")" && pwd -P)

d=$dev
while :; do
    if [ "$(stat -c %u "$d")" != 0 ] || [ $((0$(stat -c %a "$d") & 022)) -ne 0 ]; then
        echo "$0: $d must be root's and writable by root only, as sshd's ChrootDirectory wants" >&2
        exit 1
    fi
    [ "$d" = / ] && break
    d=$(dirname "$d")
done

for f in /bin/sh /bin/cat /bin/ls /bin/tar /usr/bin/find /usr/bin/scp /usr/lib/openssh/sftp-server; do
    for g in $f $(ldd $f | grep -o '/[^ ]*'); do cp -L --parents "$g" "$dev"; done
done
install -m 755 "$here/device-shell.sh" "$dev/bin/device-shell.sh"
mkdir -p "$dev/dev"
[ -c "$dev/dev/null" ] || mknod -m 666 "$dev/dev/null" c 1 3

mkdir -p "$dev/etc"
: > "$dev/etc/passwd"
for u in $user $keyuser; do
    id -u "$u" >/dev/null 2>&1 || useradd -M -d "/home/$u" -s /bin/sh "$u"
    getent passwd "$u" >> "$dev/etc/passwd"
    home=$(getent passwd "$u" | cut -d: -f6)
    mkdir -p "$dev$home"
    chown "$u" "$dev$home"
done
echo "$user:$password" | chpasswd
mkdir -p "$state" /run/sshd
chmod 755 "$state"
if [ -n "$keyuser" ]; then
    usermod -p '*' "$keyuser"
    install -m 644 "$pubkey" "$state/authorized_keys.$keyuser"
fi
[ -f "$state/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$state/ssh_host_ed25519_key"

cat > "$state/sshd_config" <<EOF
ListenAddress $address:22
HostKey "$state/ssh_host_ed25519_key"
PidFile "$state/sshd.pid"
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PubkeyAuthentication yes
AuthorizedKeysFile "$state/authorized_keys.%u"
StrictModes no
PermitRootLogin no
AllowUsers $user $keyuser
ChrootDirectory "$dev"
ForceCommand /bin/device-shell.sh
Subsystem sftp /usr/lib/openssh/sftp-server
EOF

sh "$here/stop-sshd.sh" "$address"
/usr/sbin/sshd -f "$state/sshd_config"
i=0
while [ ! -s "$state/sshd.pid" ] && [ $i -lt 50 ]; do sleep 0.1; i=$((i + 1)); done
cat "$state/sshd.pid"
