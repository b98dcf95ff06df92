#!/bin/sh
# STAND-IN: the command side of a fault recorder (RPV311 or DR60) over SSH, not the device's
# software. start-sshd.sh makes it sshd's ForceCommand and copies it to /bin in the device folder,
# which sshd uses as ChrootDirectory: so /data, /etc/fwver and /cfg are the folder's own. It runs
# the command the client sent ($SSH_ORIGINAL_COMMAND) with the device's few quirks:
#   sudo X                         runs X (the login user reads all the folder holds);
#   /bin/downloadconfig            packs the folder's cfg/ (cfg/cfg.cid, the SCL file) into
#                                  cfg.tar in the home folder, as the DR60 does;
#   /bin/ls -et                    BusyBox's full-time listing, given by GNU ls as
#                                  "mode links uid gid size Fri Jan 15 10:30:00 2021 path";
# everything else (test -e, find ... -exec /bin/ls -t, cat, scp -f, the sftp-server) runs as sent.
cmd=${SSH_ORIGINAL_COMMAND#sudo }
[ -n "$cmd" ] || exec /bin/sh
case "$cmd" in
    /bin/downloadconfig)
        cd / && exec /bin/tar -cf "$HOME/cfg.tar" cfg ;;
    *"/bin/ls -et "*)
        cmd="${cmd%%/bin/ls -et *}/bin/ls -lt --time-style='+%a %b %e %H:%M:%S %Y' ${cmd#*/bin/ls -et }" ;;
esac
exec /bin/sh -c "$cmd"
