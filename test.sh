#!/usr/bin/env bash
# Installs what the tests need on Debian (Mono, PostgreSQL, RabbitMQ, an SMTP server, Xvfb, gcc
# with Xlib), starts the services, then builds the solution and runs every test under Mono.
set -euo pipefail
cd "$(dirname "$0")"

packages="mono-complete postgresql rabbitmq-server python3-aiosmtpd xvfb x11-utils gcc libx11-dev"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

# PostgreSQL: the tests connect as postgres/postgres on 127.0.0.1; started again until it answers,
# as a server that is still shutting down reports itself as running
pg=$(ls /etc/postgresql | sort -n | tail -n 1)
for i in $(seq 30); do
  pg_isready -q && break
  pg_ctlcluster "$pg" main status >/dev/null 2>&1 || pg_ctlcluster "$pg" main start || true
  sleep 1
done
su postgres -c "psql -qc \"ALTER USER postgres PASSWORD 'postgres'\""

# RabbitMQ: the broker behind Mono's System.Messaging
for i in $(seq 60); do
  rabbitmqctl await_startup >/dev/null 2>&1 && break
  pgrep -f beam.smp >/dev/null || rabbitmq-server -detached
  sleep 1
done
rabbitmqctl await_startup >/dev/null

dotnet test Util.sln
