#!/bin/bash
# 构建并运行全部测试（需要 root）：测试在独立的网络命名空间里运行，DHCP 测试绑定 67、68 端口，广播只留在该命名空间内
set -e
cd "$(dirname "$0")"
dotnet build tests/LCT.Utils.Tests
unshare -n -m bash -c '
set -e
mount -t sysfs sysfs /sys
ip link set lo up
ip link add lct0 type veth peer name lct1
ip link set lct0 up
ip link set lct1 up
ip addr add 198.51.100.1/24 dev lct0
ip link add lct2 type veth peer name lct3
ip link set lct2 up
ip link set lct3 up
ip addr add 203.0.113.1/24 dev lct2
dotnet test tests/LCT.Utils.Tests --no-build
'
